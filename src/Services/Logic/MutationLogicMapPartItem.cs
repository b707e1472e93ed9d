/*
 * Describes one registration: a set of entity types plus one factory that chooses or builds their
 * mutation logic. Each constructor sets exactly one of the three factory properties and leaves the
 * other two null. MutationLogicMap checks them in the order old-style, DB-helper, plain.
 * IsOverride stays false unless the constructor receives it.
 */
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using GraphQLParser.AST;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    public class MutationLogicMapPartItem
    {
        /// <summary>
        /// This legacy factory builds the logic instance directly from the entity, the service
        /// provider and the middleware context.
        /// </summary>
        public Func<IKeyedEntity, IServiceProvider, IMiddlewareContext, BaseMutationLogic>? BaseMutationLogicOld { get; }

        /// <summary>
        /// Returns the logic type synchronously, from the entity alone.
        /// </summary>
        public Func<IKeyedEntity, Type>? BaseMutationLogic { get; }

        /// <summary>
        /// This asynchronous variant can query through the helper before it chooses the logic type.
        /// </summary>
        public Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task<Type>>? BaseMutationLogicWithDbHelper { get; }

        public IEnumerable<Type> Types { get; }

        /// <summary>
        /// It is passed on with the factory when the map builds or extends a creator.
        /// </summary>
        public bool IsOverride { get; }

        public MutationLogicMapPartItem(Func<IKeyedEntity, Type> baseMutationLogic, IEnumerable<Type> types)
        {
            BaseMutationLogic = baseMutationLogic;
            Types = types;
        }

        public MutationLogicMapPartItem(Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task<Type>> baseMutationLogicWithDbHelper, IEnumerable<Type> types)
        {
            BaseMutationLogicWithDbHelper = baseMutationLogicWithDbHelper;
            Types = types;
        }

        public MutationLogicMapPartItem(Func<IKeyedEntity, Type> baseMutationLogic, IEnumerable<Type> types, bool isOverride)
        {
            BaseMutationLogic = baseMutationLogic;
            Types = types;
            IsOverride = isOverride;
        }

        public MutationLogicMapPartItem(Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task<Type>> baseMutationLogicWithDbHelper, IEnumerable<Type> types, bool isOverride)
        {
            BaseMutationLogicWithDbHelper = baseMutationLogicWithDbHelper;
            Types = types;
            IsOverride = isOverride;
        }

        [Obsolete("Используйте конструктор MutationLogicMapPartItem(Func<IKeyedEntity, Type> baseMutationLogic, IEnumerable<Type> types)")]
        public MutationLogicMapPartItem(Func<IKeyedEntity, IServiceProvider, IMiddlewareContext, BaseMutationLogic> baseMutationLogic, IEnumerable<Type> types)
        {
            // An old-style item keeps IsOverride false, and the map ignores the flag for it
            // anyway.
            BaseMutationLogicOld = baseMutationLogic;
            Types = types;
        }
    }
}

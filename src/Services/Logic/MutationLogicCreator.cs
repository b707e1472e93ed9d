/*
 * Describes, for one entity type, how its base mutation logic is picked. The choice can come from
 * a synchronous selector that returns a logic type, or from an async selector that gets
 * DataContextHelperService and a cancellation token. A legacy delegate that builds a
 * BaseMutationLogic instance directly is a third option. Extra selectors, each carrying an
 * override flag, and the aspect types are kept alongside. MutationLogicFactory reads all of these
 * to decide which logic to create.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic;

internal class MutationLogicCreator
{
    public MutationLogicCreator(Func<IKeyedEntity, Type> baseMutationLogic, IEnumerable<Type> aspectLogics, bool isOverride)
    {
        BaseMutationLogic = baseMutationLogic;
        AspectLogics = aspectLogics;
        // Both lists start empty so that callers can append extra selectors after construction.
        AdditionalMutationLogics = new List<(Func<IKeyedEntity, Type>, bool)>();
        AdditionalMutationLogicsWithDbHelper = new List<(Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task<Type>>, bool)>();
        IsOverride = isOverride;
    }

    public MutationLogicCreator(Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task<Type>> baseMutationLogicWithDbHelper, IEnumerable<Type> aspectLogics, bool isOverride)
    {
        BaseMutationLogicWithDbHelper = baseMutationLogicWithDbHelper;
        AspectLogics = aspectLogics;
        AdditionalMutationLogics = new List<(Func<IKeyedEntity, Type>, bool)>();
        AdditionalMutationLogicsWithDbHelper = new List<(Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task<Type>>, bool)>();
        IsOverride = isOverride;
    }

    /// <summary>
    /// The legacy form leaves both additional lists null and IsOverride false. The factory returns
    /// this delegate's result before it reads any of them.
    /// </summary>
    public MutationLogicCreator(Func<IKeyedEntity, IServiceProvider, IMiddlewareContext, BaseMutationLogic> baseMutationLogic, IEnumerable<Type> aspectLogics)
    {
        BaseMutationLogicOld = baseMutationLogic;
        AspectLogics = aspectLogics;
    }

    public Func<IKeyedEntity, Type> BaseMutationLogic { get; }
    public Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task<Type>> BaseMutationLogicWithDbHelper { get; }
    public bool IsOverride { get; }

    /// <summary>
    /// In each tuple, the bool is that selector's override flag, used by the factory to settle
    /// conflicts between candidates.
    /// </summary>
    public List<(Func<IKeyedEntity, Type>, bool)> AdditionalMutationLogics { get; }
    public List<(Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task<Type>>, bool)> AdditionalMutationLogicsWithDbHelper { get; }

    public Func<IKeyedEntity, IServiceProvider, IMiddlewareContext, BaseMutationLogic> BaseMutationLogicOld { get; }

    public IEnumerable<Type> AspectLogics { get; }
}

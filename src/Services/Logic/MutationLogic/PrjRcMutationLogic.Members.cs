using System.Runtime.CompilerServices;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// The members of the project draft's logic that its parts call and that the other parts do
    /// not hold.
    /// </summary>
    public partial class PrjRcMutationLogic
    {
        /// <summary>
        /// The draft's key argument (<see cref="PrjRcPkCustomArg"/>) of the operation; none when
        /// the caller gave none.
        /// </summary>
        private T? NormalizeAndGetPrimaryKey<T>(bool normalize) where T : class
            => Context.TryGetValue<T>(out var argument) ? argument : null;

        /// <summary>
        /// The key argument of the entity's save, when the caller gave one. With normalize set, its
        /// key and kind of change are filled from the draft where it leaves them open.
        /// </summary>
        private object? NormalizeAndGetPrimaryKey<TEntity>(EntityEntry entityEntry, CancellationToken cancellationToken, bool normalize)
            where TEntity : class, IKeyedEntity
        {
            var argument = NormalizeAndGetPrimaryKey<PrjRcPkCustomArg>(normalize);
            if (argument != null && normalize && entityEntry.Entity is IPrjRc prjRc)
            {
                argument.IsnPrj ??= prjRc.IsnPrj;
                if (argument.BusinessVersion == PrjRcBusinessVersion.None && prjRc.BusinessVersion != null)
                    argument.BusinessVersion = prjRc.BusinessVersion.Value;
            }
            return argument;
        }

        /// <summary>
        /// A new draft carries no lock: the lock columns that the entity has are cleared on add.
        /// </summary>
        private static void ClearLockPropertiesIfNeeded(EntityEntry entityEntry)
        {
            if (entityEntry.State != EntityState.Added)
                return;
            foreach (var name in new[] { "IsnUserLock", "LockFlag", "LockDate" })
            {
                if (entityEntry.Metadata.FindProperty(name) != null)
                    entityEntry.CurrentValues[name] = null;
            }
        }

        /// <summary>
        /// The error of the key with its numbering tag (Data["Tag"]).
        /// </summary>
        private static BusinessLogicException BusinessErrorLoc<E>(int tag, string key, params object[] argsKeys) where E : BusinessLogicException
        {
            var exception = BaseMutationLogic.BusinessErrorLoc<E>(key, argsKeys);
            exception.Data["Tag"] = tag;
            return exception;
        }

        private void LogInformation(string message) => Logger.LogInformation("{Message}", message);

        private void LogError(string message) => Logger.LogError("{Message}", message);

        /// <summary>
        /// The next inner number of the drafts of the docgroup in the draft's inner year: one
        /// after the greatest numeric one (1 when there is none).
        /// </summary>
        private async Task<long> GetMaxPrjInnerNumAsync(CancellationToken cancellationToken = default)
        {
            var innerNums = await DataContext.PrjRcs
                .Where(p => p.DueDocgroup == PrjRc.DueDocgroup && p.PrjInnerYear == PrjRc.PrjInnerYear && p.PrjInnerNum != null)
                .Select(p => p.PrjInnerNum)
                .ToListAsync(cancellationToken);
            return innerNums.Select(p => long.TryParse(p, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// The logic and member that make a call, for the log of the called service.
        /// </summary>
        private string CallerInfo([CallerMemberName] string callerName = "") => $"{GetType().Name}.{callerName}";

        /// <summary>
        /// The entity as it was read, before the changes of this operation.
        /// </summary>
        private Task<T> GetEntityOriginalValuesAsync<T>(T entity, CancellationToken cancellationToken = default) where T : class, IKeyedEntity
            => Task.FromResult(DataContextHelper.GetOriginalEntity(entity));

        private Task<T> GetEntityByPrimaryKeyAsync<T>(object key, CancellationToken cancellationToken = default) where T : class, IKeyedEntity
            => DataContextHelper.GetEntityByPrimaryKeyAsync<T>(key, cancellationToken);

        /// <summary>
        /// Adds the entity and saves it through the given mutation context.
        /// </summary>
        private async Task AddAsync<T>(T entity, MutationContext context) where T : class, IKeyedEntity
        {
            DataContext.SetAddedState(entity);
            await DataContext.SaveChangesAsync(ServiceProvider, context);
        }

        /// <summary>
        /// Fills a new entity (for the entities that the logic adds).
        /// </summary>
        private static T Fill<T>(T entity, Action<T> fill)
        {
            fill(entity);
            return entity;
        }

        /// <summary>
        /// The number of the draft's attribute values as stored.
        /// </summary>
        private Task<int> GetArPrjValueCacheTotalCountAsync(CancellationToken cancellationToken = default)
            => DataContext.ArPrjValues.CountAsync(p => p.IsnPrj == PrjRc.IsnPrj, cancellationToken);

        /// <summary>
        /// The saves after the draft's own one: made by the logic itself, so without the user's
        /// rights checks.
        /// </summary>
        private static void LateMutation(IMiddlewareContext context) => context.SetVerifyRights(false);

        private MutationAssistant MutationAssistant => new(DataContext);
    }

    /// <summary>
    /// The entities of an operation as the change tracker holds them.
    /// </summary>
    public class MutationAssistant
    {
        private readonly IDataContext _dataContext;

        public MutationAssistant(IDataContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// The added entities of the type; false when there is none.
        /// </summary>
        public bool TryGetNewEntities<T>(out List<T> entities) where T : class
        {
            entities = _dataContext.ChangeTracker.Entries().Where(e => e.State == EntityState.Added).Select(e => e.Entity).OfType<T>().ToList();
            return entities.Count > 0;
        }
    }
}

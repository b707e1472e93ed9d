/*
 * Checks and completes a resolution calendar (RepeatRes) as it is saved, as one step in the base
 * mutation pipeline. ApplyPreLogicAsync takes the entity from the entry, loads its parent
 * Resolution and initialises that resolution's references. The RepeatRes and Resolution fields it
 * sets are then read by the rights check, the post-logic and the protocol write, so it must run
 * first for the same entry. Post-logic assigns an id on insert, enforces the active-resolution
 * rules and the IntervalType enum, then saves Sstu data. The reverse path saves the resolution
 * again and reverses the Sstu save.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Класс предоставляет внутреннюю бизнес-логику при работе со календарями процессов резолюции (RepeatRes).
    /// </summary>
    public class RepeatResMutationLogic : BasePrjDocMutationLogic
    {
        /// <summary>
        /// Holds the entity of the entry being processed; it is assigned only in
        /// ApplyPreLogicAsync.
        /// </summary>
        protected IRepeatRes RepeatRes;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RepeatResMutationLogic"/>.
        /// </summary>
        /// <param name="provider">Провайдер запросов для инъекции.</param>
        /// <param name="context">Данные промежуточного обработчика для извлечения общих данных запроса.</param>
        public RepeatResMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <inheritdoc />
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // A direct cast, so an entity that is not an IRepeatRes throws InvalidCastException
            // here.
            RepeatRes = (IRepeatRes)entityEntry.Entity;

            Resolution = await DataContextHelper.GetResolutionFromRepeatResAsync(RepeatRes, cancellationToken);

            // Stopping here keeps the rights check and post-logic from dereferencing a null
            // Resolution.
            if (Resolution == null)
            {
                throw new InvalidOperationException("Resolution for RepeatRes not found. {RepeatResMutationLogic}");
            }

            await InitResolutionRefsAsync(cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // A calendar has no rights of its own: access is decided by its parent resolution.
            await CheckBaseResolutionRightsAsync(cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Так как календарь резолюции имеет тип Резолюция, то для добавляемого календаря "создается" резолюция, осуществляется запрос в таблицу seq_resolution
            if (entityEntry.State == EntityState.Added)
            {
                // The id is fetched only on insert, so an update keeps the id it already has.
                RepeatRes.IsnRepeatRes = await DataContextHelper.GetSeqAsync("seq_resolution", cancellationToken);
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                // Calendars are refused on Item-kind resolutions, on both insert and update.
                if (Resolution.KindResolution == ResolutionKind.Item)
                {
                    throw new InvalidOperationException(SystemErrors.REPEAT_RES_ITEM_INVALID);
                }

                if (entityEntry.State == EntityState.Added)
                {
                    // При добавлении календаря допускаем задание активной резолюции, если активная резолюция проставлена,  проверяем, что активной является текущая резолюция.
                    if (RepeatRes.IsnActiveResolution == null || RepeatRes.IsnActiveResolution <= 0)
                    {
                        RepeatRes.IsnActiveResolution = Resolution.IsnResolution;
                    }
                    else if (RepeatRes.IsnActiveResolution != Resolution.IsnResolution)
                    {
                        throw new InvalidOperationException(SystemErrors.REPEAT_RES_ADD_INVALID_ACTIVE_RESOLUTION);
                    }
                }
                else if (entityEntry.State == EntityState.Modified)
                {
                    // При модификации календаря запрещаем модифицировать активную резолюцию (поле не доступно пользователю)
                    if (RepeatRes.IsnActiveResolution != null)
                    {
                        // The check runs only when the field has a value, so a calendar whose
                        // active resolution is null passes unchecked.
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, "IsnActiveResolution", false);
                    }
                }

                // IntervalType must hold a defined enum value on both insert and update.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(entityEntry, "IntervalType");
            }

            if (entityEntry.State.IsUpdateOrDelete())
            {
                // При удалении календаря текущей резолюции все равно проверяем, что календарь текущей резолюции является активным
                if (RepeatRes.IsnActiveResolution != null && RepeatRes.IsnActiveResolution != Resolution.IsnResolution)
                {
                    throw new InvalidOperationException(SystemErrors.REPEAT_RES_MODIFY_INVALID_ACTIVE_RESOLUTION);
                }
            }

            // Runs for every state that reaches this point, including deletes.
            await SaveSstuForResolutionAsync(cancellationToken);
        }

        /// <inheritdoc />
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // The resolution is saved before its Sstu save is reversed.
            await ResolutionSaveAsync(cancellationToken);
            await SaveSstuForResolutionReverseAsync(cancellationToken);
        }

        protected override Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Writes one protocol record per state, with the third argument set to I, D or U; any
            // other state writes nothing. The lambda passes the active resolution id.
            if (entityEntry.State == EntityState.Added)
            {
                ProtWrite.Write(RepeatRes, "R", "U", "I", "RPT", null, () => RepeatRes.IsnActiveResolution);
            }
            else if (entityEntry.State == EntityState.Deleted)
            {
                ProtWrite.Write(RepeatRes, "R", "U", "D", "RPT", null, () => RepeatRes.IsnActiveResolution);
            }
            else if (entityEntry.State == EntityState.Modified)
            {
                ProtWrite.Write(RepeatRes, "R", "U", "U", "RPT", null, () => RepeatRes.IsnActiveResolution);
            }

            return Task.CompletedTask;
        }
    }
}

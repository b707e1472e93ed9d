/*
 * Mutation logic for archive descriptors, open only to users with both the Admin and ArrDescripts
 * rights. Post logic freezes ApiName and ArType, and validates Owner and the first character of
 * Status against fixed code sets. An addition or deletion must be the only pending change in the
 * context. Deletion also needs the FORCE_DELETE_AR_DESCRIPT flag and no remaining doc groups.
 * ApplyLogicAfterAsync detaches a deleted entry. ApplyLogicReverseAsync calls CrArFieldAsync or
 * DropArFieldAsync according to the state captured in ApplyPreLogicAsync and turns a non-zero
 * result into a business error.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Логика мутаций для <see cref="IArDescript"/>.
    /// </summary>
    public class ArDescriptMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Accepted in Owner in addition to the four codes, but never as the first character of
        /// Status.
        /// </summary>
        private static readonly string _ownerInactiveValue = "_";
        /// <summary>
        /// Valid codes for Owner and the only valid codes for the first character of Status.
        /// </summary>
        private static readonly string[] _ownerValues = new[] { "C", "O", "R", "T" };

        private IArDescript _arDescript;
        /// <summary>
        /// Kept so ApplyLogicReverseAsync, which receives no entry, can tell an addition from a
        /// deletion. ApplyLogicAfterAsync also sets a deleted entry to Detached.
        /// </summary>
        private EntityState _arDescriptState;

        public ArDescriptMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            _arDescript = (IArDescript)entityEntry.Entity;
            _arDescriptState = entityEntry.State;

            return Task.CompletedTask;
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // Both rights are required, Admin first and then ArrDescripts, each with its own
            // error.
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
            }

            if (!User.HasTechRight(TechRightDelo.ArrDescripts))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", Resources.ArDescript_name);
            }

            return Task.CompletedTask;
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // ApiName and ArType may not change once stored.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(_arDescript.ApiName));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(_arDescript.ArType));

            // Status is checked as required before its first character is read below.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IArDescript, string>(_arDescript.Status,
                nameof(_arDescript.Status));

            // Owner accepts C, O, R, T or "_". For example, Owner "_" passes, but a Status
            // starting with "_" fails the next check.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IArDescript, string>(_arDescript.Owner,
                nameof(_arDescript.Owner), _ownerValues.Union(new[] { _ownerInactiveValue }).ToArray());

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IArDescript, string>(_arDescript.Status[0].ToString(),
                nameof(_arDescript.Status), _ownerValues);

            // Additions and deletions must be saved alone. Any other changed entity gives
            // AR_DESCRIPT_SAVE_ANOTHER, checked first, and any other changed descriptor gives
            // AR_DESCRIPT_SAVE_ONE. Updates skip both checks.
            if (entityEntry.State.IsAddOrDelete())
            {
                if (DataContext.ChangeTracker.Entries().Any(p =>
                        p.Entity != _arDescript && p.State.HasAnyChange() && !(p.Entity is IArDescript)))
                {
                    throw new InvalidOperationException(SystemErrors.AR_DESCRIPT_SAVE_ANOTHER);
                }

                if (DataContext.ChangeTracker.Entries().Any(p =>
                        p.Entity != _arDescript && p.State.HasAnyChange() && p.Entity is IArDescript))
                {
                    throw new InvalidOperationException(SystemErrors.AR_DESCRIPT_SAVE_ONE);
                }
            }

            if (entityEntry.State == EntityState.Deleted)
            {
                // The caller must store a true bool under FORCE_DELETE_AR_DESCRIPT in
                // Context.UserData. A missing key, a non-bool value or false all stop the
                // deletion.
                if (!Context.UserData.TryGetValue("FORCE_DELETE_AR_DESCRIPT", out var forceDeleteValue) ||
                    !(forceDeleteValue is bool forceDelete) || !forceDelete)
                {
                    throw new InvalidOperationException(
                        "Cannot delete ArDescript without FORCE_DELETE_AR_DESCRIPT");
                }

                // Doc groups already marked deleted in this context do not block; any other one
                // raises AR_DESCRIPT_DOCGROUP_EXISTS.
                var arDocgroups = await DataContextHelper.GetCollectionAsync(_arDescript,
                    p => p.ArDocgroups, cancellationToken);
                if (arDocgroups.Any(p => DataContext.Entry(p).State != EntityState.Deleted))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("AR_DESCRIPT_DOCGROUP_EXISTS");
                }
            }
        }

        public override Task ApplyLogicAfterAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // After processing, a deleted descriptor's entry is set to Detached, so the context no
            // longer tracks it as Deleted.
            if (entityEntry.State == EntityState.Deleted)
            {
                entityEntry.State = EntityState.Detached;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Метод обратной обработки метаданных.
        /// </summary>
        /// <param name="cancellationToken">Маркер отмены операции.</param>
        /// <returns>Задача, представляющая асинхронную операцию.</returns>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // IsnArDescript must have a value here; .Value on a null throws
            // InvalidOperationException. An added descriptor calls CrArFieldAsync with the fixed
            // string and 1, and any non-zero result raises AR_DESCRIPT_ADD_ERROR.
            if (_arDescriptState == EntityState.Added)
            {
                var newFieldOrder = await DataContextHelper.CrArFieldAsync(_arDescript.IsnArDescript!.Value,
                    ",tname,prj_tname,", 1, cancellationToken);
                if (newFieldOrder != 0)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("AR_DESCRIPT_ADD_ERROR");
                }
            }
            else if (_arDescriptState == EntityState.Deleted)
            {
                // A deleted descriptor calls DropArFieldAsync; as with creation, only 0 counts as
                // success. Updates do nothing here.
                var response = await DataContextHelper.DropArFieldAsync(_arDescript.IsnArDescript!.Value,
                    cancellationToken);
                if (response != 0)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("AR_DESCRIPT_DELETE_ERROR");
                }
            }
        }
    }
}

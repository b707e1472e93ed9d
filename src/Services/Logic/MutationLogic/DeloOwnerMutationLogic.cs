/*
 * Guards edits to the delo owner record. Adding or deleting it is refused, and only a user holding
 * both Admin and CurrOrganiz may change it. ApplyPreLogicAsync stores the typed entity in the
 * DeloOwner field, and ApplyPostLogicAsync reads it back, so the post step depends on the pre step
 * having run on the same instance. When IsnOrganiz changes, the post step checks the linked
 * organization: it must be a node, and no department other than the one with Due "0." may link to
 * it. An empty Name is filled from the organization, and Name is required at the end.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Briraria.Delo.Platform.Storage.Helpers.ErrorHelper;
using static Briraria.Delo.Platform.Storage.Helpers.Rights.AbsoluteRightDelo;
using static Briraria.Delo.Platform.Storage.Helpers.Rights.TechRightDelo;
using static Briraria.Delo.Platform.Storage.Helpers.ValidationHelper<Briraria.Delo.Platform.Storage.Model.Helpers.ResourceManagerWrapperDelo>;
using Properties = Briraria.Delo.Platform.Storage.Model.Properties;
using static Briraria.Delo.Platform.Storage.Extensions.EntityEntryExtensions;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Становится доступной при наличии пометки [LogicClass(nameof(DeloOwnerMutationLogic))] в сущностях IDeloOwner
    /// </summary>
    public class DeloOwnerMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Заполнение типизированной сущности
        /// </summary>
        protected IDeloOwner DeloOwner;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="context"></param>
        public DeloOwnerMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <summary>
        /// Выполнение основной логики до внесения изменений в БД, если IEntityManager.SaveAsync вернул 0, данный метод будет проигнорирован.
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Kept in a field because ApplyPostLogicAsync reads DeloOwner instead of casting the
            // entry again.
            DeloOwner = (IDeloOwner)entityEntry.Entity;
            // Entries that IsAddOrDelete reports are refused with InvalidOperationException rather
            // than a business error, so only edits proceed.
            if (entityEntry.State.IsAddOrDelete())
                throw new InvalidOperationException(SystemErrors.DELO_OWNER_ADD_OR_DELETE);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Выполнение проверки на права
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Admin is checked first, so a user lacking both rights gets NO_RIGHT naming Admin,
            // not CLASSIF_NO_RIGHT.
            if (!User.HasDeloRight(Admin))
                throw CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);

            if (!User.HasTechRight(CurrOrganiz))
                throw CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", Properties.Resources.DeloOwner_name);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Исполнение дополнительной логики после сохранения изменений в БД
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The organization checks run only when IsnOrganiz changed, but Name is validated at
            // the end in every case.
            if (entityEntry.AnyFieldsChanged(nameof(DeloOwner.IsnOrganiz)))
            {
                // Looked up by IsnNode equal to the owner's IsnOrganiz; if nothing is found, the
                // node check, the department check and the Name fill-in are all skipped.
                IOrganizCl organiz = await DataContextHelper.GetEntityByKeyAsync<IOrganizCl>(nameof(IOrganizCl.IsnNode), DeloOwner.IsnOrganiz, cancellationToken);
                if (organiz != null)
                {
                    // IsNode must be exactly 1; any other value, such as 0, fails the save.
                    if (organiz.IsNode != 1)
                    {
                        throw new InvalidOperationException(SystemErrors.DELO_OWNER_NODE_FAIL);
                    }

                    // Refuses the organization if any department whose DueLinkOrganiz equals the
                    // organization's Due exists, except one with Due "0.".
                    if (await DataContext.Departments.Where(p =>
                        p.DueLinkOrganiz == organiz.Due && p.Due != "0.")
                        .AnyAsync(cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("DELO_OWNER_INVALID_ORG_DEP");
                    }

                    // A non-empty Name is kept; only a null or empty Name takes the organization's
                    // ClassifName.
                    if (string.IsNullOrEmpty(DeloOwner.Name))
                    {
                        DeloOwner.Name = organiz.ClassifName;
                    }
                }
            }

            // Also runs when IsnOrganiz did not change, so an edit leaving Name empty fails here,
            // as does a fill-in from an empty ClassifName.
            ValidateValueRequired<IDeloOwner, string>(DeloOwner.Name, nameof(DeloOwner.Name));
        }
    }
}

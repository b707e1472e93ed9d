/*
 * Validates a print-info record attached to an owner and checks the user's right to edit that
 * owner. ApplyPreLogicAsync requires IsnOwner and OwnerKind, forbids changing either, and limits
 * OwnerKind to four codes. CheckRightsAsync resolves the owner by kind: a department, an
 * organization, a citizen, or a contact, which is replaced by its organization. It then applies
 * that owner type's rights, but only when the owner itself is not being added or deleted in the
 * same save.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class CbPrintInfoMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// These are the four accepted OwnerKind codes. Each one decides which entity IsnOwner is
        /// looked up in within CheckRightsAsync.
        /// </summary>
        private const long DepartmentOwnerKind = 104L;
        private const long OrganizationOwnerKind = 106L;
        private const long CitizenOwnerKind = 109L;
        private const long ContactOwnerKind = 630L;

        public CbPrintInfoMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var printInfo = (ICbPrintInfo)entityEntry.Entity;

            // These checks run on every entry passed in, whatever its state. Fixing IsnOwner and
            // OwnerKind means a record can never be moved to another owner.
            ValidationHelper<ResourceManagerWrapperDelo>
                .ValidateValueRequired<ICbPrintInfo, long?>(printInfo.IsnOwner, nameof(ICbPrintInfo.IsnOwner));
            ValidationHelper<ResourceManagerWrapperDelo>
                .ValidateValueNotChanged(entityEntry, nameof(ICbPrintInfo.IsnOwner));

            ValidationHelper<ResourceManagerWrapperDelo>
                .ValidateValueRequired<ICbPrintInfo, long?>(printInfo.OwnerKind, nameof(ICbPrintInfo.OwnerKind), 0L);
            ValidationHelper<ResourceManagerWrapperDelo>
                .ValidateValueNotChanged(entityEntry, nameof(ICbPrintInfo.OwnerKind));

            // Any OwnerKind outside the four constants is rejected here. That leaves the switch in
            // CheckRightsAsync with no other kind to handle.
            ValidationHelper<ResourceManagerWrapperDelo>
            .ValidateValueEnum<ICbPrintInfo, long?>(printInfo.OwnerKind, nameof(ICbPrintInfo.OwnerKind),
                DepartmentOwnerKind, OrganizationOwnerKind,
                CitizenOwnerKind, ContactOwnerKind);

            return Task.CompletedTask;
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var printInfo = (ICbPrintInfo)entityEntry.Entity;
            IKeyedEntity? owner = printInfo.Owner;
            // The loaded Owner navigation is used first. Only when it is null is the owner
            // fetched: departments and organizations by IsnNode, citizens and contacts by primary
            // key.
            if (owner == null && printInfo.OwnerKind != null)
            {
                switch (printInfo.OwnerKind!.Value)
                {
                    case DepartmentOwnerKind:
                        owner = await DataContextHelper.GetEntityByKeyAsync<IDepartment>(
                            nameof(IDepartment.IsnNode), printInfo.IsnOwner, cancellationToken);
                        break;
                    case OrganizationOwnerKind:
                        owner = await DataContextHelper.GetEntityByKeyAsync<IOrganizCl>(
                            nameof(IOrganizCl.IsnNode), 
                            printInfo.IsnOwner, cancellationToken);
                        break;
                    case CitizenOwnerKind:
                        owner = await DataContextHelper.GetEntityByPrimaryKeyAsync<ICitizen>(printInfo.IsnOwner, cancellationToken);
                        break;
                    case ContactOwnerKind:
                        owner = await DataContextHelper.GetEntityByPrimaryKeyAsync<IContact>(printInfo.IsnOwner, cancellationToken);
                        break;
                }
            }
            // A contact's settings are guarded by the rights on its organization.
            if (owner is IContact contact)
                owner = await DataContextHelper.GetEntityFromReferenceAsync(contact, p => p.OrganizCl, cancellationToken);

            // Owners that are being added or deleted in this save get no checks here. Their own
            // entries carry that change.
            if (!DataContext.Entry(owner).State.IsAddOrDelete())
            {
                if (owner is IDepartment department)
                {
                    if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
                    }

                    if (!User.HasTechRight(TechRightDelo.Departments))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT",
                            TechRightNames.Departments);
                    }

                    // The tech right is checked for the parent Due of the department, not for the
                    // department's own Due.
                    if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Departments, 
                            IdentityHelper.GetParentDue(department.Due), cancellationToken))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR",
                            TechRightNames.Departments);
                    }
                }
                else if (owner is ICitizen citizen)
                {
                    var hasAdminRight = User.HasDeloRight(AbsoluteRightDelo.Admin);
                    var hasTechRight = User.HasTechRight(TechRightDelo.Citizens);
                    var isOldAdmin = User.HasDeloRight(AbsoluteRightDelo.AddCitizen);
                    var isAdminEditAll =
                        User.GetDeloRightFlag(AbsoluteRightDelo.EditCitizen) == '1';
                    var isAdminEditSome =
                        User.GetDeloRightFlag(AbsoluteRightDelo.EditCitizen) == '2';
                    // A user with the old AddCitizen right but neither the full admin pair nor
                    // flag '1' counts as edit-all only for a citizen whose InsWho and UpdWho both
                    // equal UserId. For example, if the user created the citizen but someone else
                    // edited it last, this gives false.
                    if (!(hasAdminRight && hasTechRight) && !isAdminEditAll && isOldAdmin)
                    {
                        isAdminEditAll = citizen.InsWho == UserId && citizen.UpdWho == UserId;
                    }
                    // The edit is refused unless the user has Admin with the Citizens tech right,
                    // edit-all, or flag '2' on EditCitizen.
                    if (!(hasAdminRight && hasTechRight) && !isAdminEditAll && !isAdminEditSome)
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CITIZEN_NO_EDIT_RIGHT");
                    }
                    // A user who passes only through flag '2' has this entry checked by
                    // ClassifHelper.CheckForNotEmptyChanging, with the partial-rights error to
                    // throw.
                    if (!(hasAdminRight && hasTechRight) && !isAdminEditAll && isAdminEditSome)
                    {
                        ClassifHelper.CheckForNotEmptyChanging(entityEntry,
                            ErrorHelper.CommonBusinessError<BusinessLogicException>(
                                "CITIZEN_NO_EDIT_RIGHT_ALL_FIELDS"));
                    }
                }
                else if (owner is IOrganizCl organiz)
                {
                    // This branch mirrors the citizen branch, using the OrganizList tech right and
                    // the AddOrganization and EditOrganization rights.
                    var hasAdminRight = User.HasDeloRight(AbsoluteRightDelo.Admin);
                    var hasTechRight = User.HasTechRight(TechRightDelo.OrganizList);
                    var isOldAdmin = User.HasDeloRight(AbsoluteRightDelo.AddOrganization);
                    var isAdminEditAll = User.GetDeloRightFlag(AbsoluteRightDelo.EditOrganization) == '1';
                    var isAdminEditSome = User.GetDeloRightFlag(AbsoluteRightDelo.EditOrganization) == '2';
                    // The fallback to edit-all again applies only when the organization's InsWho
                    // and UpdWho both equal UserId.
                    if (!(hasAdminRight && hasTechRight) && !isAdminEditAll && isOldAdmin)
                    {
                        isAdminEditAll = organiz.InsWho == UserId && organiz.UpdWho == UserId;
                    }
                    if (!(hasAdminRight && hasTechRight) && !isAdminEditAll && !isAdminEditSome)
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ORGANIZ_CL_NO_EDIT_RIGHT");
                    }
                    // Flag '2' on EditOrganization limits the user to what
                    // ClassifHelper.CheckForNotEmptyChanging allows, failing with the
                    // ORGANIZ_CL_NO_EDIT_RIGHT_ALL_FIELDS error.
                    if (!(hasAdminRight && hasTechRight) && !isAdminEditAll && isAdminEditSome)
                    {
                        ClassifHelper.CheckForNotEmptyChanging(entityEntry,
                            ErrorHelper.CommonBusinessError<BusinessLogicException>(
                                "ORGANIZ_CL_NO_EDIT_RIGHT_ALL_FIELDS"));
                    }
                }
            }
        }
    }
}

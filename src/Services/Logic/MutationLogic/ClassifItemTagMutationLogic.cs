/*
 * Enforces the mutation rules for links between a classifier item and a tag, by overriding hooks
 * of BaseMutationLogic. Changing an existing link is refused. Adding or deleting a link requires
 * rights that depend on the kind of its owner, which is resolved from the loaded navigation or
 * looked up by kind and key. Each accepted addition or deletion is then written to the protocol.
 * The overrides share no fields, and each works only from the tracked entry's state and entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class ClassifItemTagMutationLogic : BaseMutationLogic
    {
        public ClassifItemTagMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context) : base(serviceProvider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Only Modified entries are refused here, so Added and Deleted entries go on to the
            // rights check.
            if (entityEntry.State == EntityState.Modified)
                throw new InvalidOperationException(SystemErrors.CLASSIF_ITEMTAG_PROHIBITED_MODIFICATION);

            return Task.CompletedTask;
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var classifItemTag = (IClassifItemTag)entityEntry.Entity;

            var owner = classifItemTag.Owner;
            // When the Owner navigation is not loaded, KindOwner chooses the lookup used with
            // IsnOwner. Departments, organizations and rubrics are found by their IsnNode column,
            // while citizens are found by primary key. An unlisted kind, or a missing KindOwner,
            // leaves owner null, which ends in the unknown-type exception below.
            if (owner is null && classifItemTag.KindOwner.HasValue)
            {
                owner = (ClassifKindsEnum)classifItemTag.KindOwner.Value switch
                {
                    ClassifKindsEnum.Org
                        => await DataContextHelper.GetEntityByKeyAsync<IDepartment>(nameof(IDepartment.IsnNode), classifItemTag.IsnOwner!, cancellationToken),
                    ClassifKindsEnum.OrgCorresp
                        => await DataContextHelper.GetEntityByKeyAsync<IOrganizCl>(nameof(IOrganizCl.IsnNode), classifItemTag.IsnOwner!, cancellationToken),
                    ClassifKindsEnum.Citizens
                        => await DataContextHelper.GetEntityByPrimaryKeyAsync<ICitizen>(classifItemTag.IsnOwner!, cancellationToken),
                    ClassifKindsEnum.Rubricator
                        => await DataContextHelper.GetEntityByKeyAsync<IRubricCl>(nameof(IRubricCl.IsnNode), classifItemTag.IsnOwner!, cancellationToken),
                    _ => owner
                };
            }

            // Organizations and citizens share one decision path, and only the four rights read
            // differ between them.
            if (owner is IOrganizCl or ICitizen) // Проверка прав: организации и граждане
            {
                bool hasRightToViewOrganizations, hasRightOrganizationAdd, hasRightOrganizationEdit, hasRightOrganizationOwnEdit;
                if (owner is IOrganizCl)
                {
                    hasRightToViewOrganizations = User.HasTechRight(TechRightDelo.OrganizList);
                    hasRightOrganizationAdd = User.HasDeloRight(AbsoluteRightDelo.AddOrganization);
                    hasRightOrganizationEdit = User.HasDeloRight(AbsoluteRightDelo.EditOrganization);
                    hasRightOrganizationOwnEdit = User.GetDeloRightFlag(AbsoluteRightDelo.EditOrganization) == '2';
                }
                else
                {
                    hasRightToViewOrganizations = User.HasTechRight(TechRightDelo.Citizens);
                    hasRightOrganizationAdd = User.HasDeloRight(AbsoluteRightDelo.AddCitizen);
                    hasRightOrganizationEdit = User.HasDeloRight(AbsoluteRightDelo.EditCitizen);
                    hasRightOrganizationOwnEdit = User.GetDeloRightFlag(AbsoluteRightDelo.EditCitizen) == '2';
                }

                // Adding a link is allowed with any one of the four rights, including the own-edit
                // flag alone.
                if (entityEntry.State == EntityState.Added)
                {
                    if (hasRightToViewOrganizations || hasRightOrganizationAdd || hasRightOrganizationEdit || hasRightOrganizationOwnEdit)
                        return;
                }
                else if (entityEntry.State == EntityState.Deleted)
                {
                    // Deleting a link needs the view right or the full edit right. The add right
                    // on its own is not enough here.
                    if (hasRightToViewOrganizations || hasRightOrganizationEdit)
                        return;

                    // With only the own-edit flag, deletion is passed to
                    // ClassifHelper.CheckForNotEmptyChanging together with the other-user-changed
                    // error.
                    if (hasRightOrganizationOwnEdit)
                    {
                        var text = ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_ITEMTAG_OTHER_USER_CHANGED");
                        ClassifHelper.CheckForNotEmptyChanging(entityEntry, text);
                        return;
                    }
                }

                // This line is reached when the rights are lacking or the state is neither Added
                // nor Deleted.
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_ITEMTAG_NORIGHT");
            }
            else if (owner is IDepartment department)
            {
                ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Departments);

                // Department rights are checked against the parent's Due, not the department's own
                // Due.
                var parentDue = IdentityHelper.GetParentDue(department.Due);
                // Access is denied when the parent Due is empty and the user lacks the Departments
                // right for all, or when HasTechRightForAsync rejects the parent Due. Because of
                // short-circuiting, the async call is skipped only when the first condition is
                // true.
                var hasNoRightToItemsOrg = (string.IsNullOrEmpty(parentDue) && !User.HasTechRightForAll(TechRightDelo.Departments)) ||
                                        !await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Departments, parentDue, cancellationToken);
                if (hasNoRightToItemsOrg)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_ITEMTAG_NORIGHT");
            }
            else if (owner is IRubricCl rubric)
            {
                ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Rubrics);

                // Unlike the department branch, an empty parent Due gets no special case, and it
                // goes straight to HasTechRightForAsync.
                var parentDue = IdentityHelper.GetParentDue(rubric.Due);
                if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Rubrics, parentDue, cancellationToken))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_ITEMTAG_NORIGHT");
            }
            else
            {
                throw new InvalidOperationException(SystemErrors.CLASSIF_ITEMTAG_UNKNOWN_TYPE);
            }
        }

        protected override async Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Modified entries produce no protocol record.
            if (entityEntry.State == EntityState.Modified)
                return;

            var classifItemTag = (IClassifItemTag)entityEntry.Entity;
            // The referenced tag is loaded only so that its Name can be written to the protocol.
            var classifTagCl = await DataContextHelper.GetEntityFromReferenceAsync<IClassifItemTag, IClassifTagCl>(classifItemTag, x => x.ClassifTag!, cancellationToken);

            var strTypeOwner = string.Empty; // Вид объекта
            // The owner-type code is taken from KindOwner alone. A null or unlisted kind throws,
            // even when the Owner navigation itself is loaded.
            strTypeOwner = (ClassifKindsEnum?)classifItemTag.KindOwner switch
            {
                ClassifKindsEnum.Org => "I",
                ClassifKindsEnum.OrgCorresp => "Z",
                ClassifKindsEnum.Citizens => "C",
                ClassifKindsEnum.Rubricator => "RUB",
                _ => throw new InvalidOperationException(SystemErrors.CLASSIF_ITEMTAG_UNKNOWN_TYPE)
            };

            var statusOwner = string.Empty; // Тип объекта
            // For any state other than Deleted or Added, statusOwner stays empty.
            switch (entityEntry.State)
            {
                case EntityState.Deleted:
                    statusOwner = "D";
                    break;
                case EntityState.Added:
                    statusOwner = "I";
                    break;
            }

            // One record is written per entry. It holds the link, the owner-type code, the status
            // code, the owner key and the tag name.
            ProtWrite.Write(classifItemTag, strTypeOwner, "U", statusOwner, "TAG", classifItemTag.IsnOwner, null, classifTagCl!.Name, null, null);
        }
    }
}

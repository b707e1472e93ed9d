/*
 * Checks and fills number-creation records of either the project or the regular kind.
 * ApplyPreLogicAsync records whether the entry is being deleted, picks the record and its
 * interface type, and loads the document group it references. CheckRightsAsync and
 * ApplyPostLogicAsync read those shared fields, so pre-logic must have run first for the same
 * entry. On insert or update, post-logic fills a default base number, enforces required values and
 * demands that the group allows numbering.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public abstract class BaseNumcreationMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Set to 1 when the entry is being deleted and 0 for any other state.
        /// </summary>
        protected long Oper;
        protected IKeyedEntity Numcreation;
        protected Type TypeNumcreation;
        protected IDocgroupCl Docgroup;

        public BaseNumcreationMutationLogic(IServiceProvider provider, IMiddlewareContext context) :
            base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            Oper = entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Deleted ? 1 : 0;

            // The project interface is tested first, so an entity that implements both interfaces
            // is treated as a project record.
            if (entityEntry.Entity is IPrjNumcreation prjNumcreation)
            {
                Numcreation = prjNumcreation;
                TypeNumcreation = typeof(IPrjNumcreation);
            }
            else if (entityEntry.Entity is INumcreation numcreation)
            {
                Numcreation = numcreation;
                TypeNumcreation = typeof(INumcreation);
            }

            // A null group key fails here. A present but negative key, such as -5, passes this
            // check and is rejected just below.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(TypeNumcreation, (long?)Numcreation["IsnDocgroup"], "IsnDocgroup");

            if ((long?)Numcreation["IsnDocgroup"] < 0)
            {
                throw new InvalidOperationException(
                    string.Format(SystemErrors.COLUMN_INVALID,
                        Model.Properties.Resources.Numcreation_IsnDocgroup_name,
                        Model.Properties.Resources.Numcreation_name));
            }

            // The group is looked up by its node key. A key that matches no group gives null and
            // the same column error.
            Docgroup = await DataContextHelper.GetEntityByKeyAsync<IDocgroupCl>(nameof(IDocgroupCl.IsnNode), Numcreation["IsnDocgroup"], cancellationToken);

            if (Docgroup == null)
            {
                throw new InvalidOperationException(
                    string.Format(SystemErrors.COLUMN_INVALID,
                        Model.Properties.Resources.Numcreation_IsnDocgroup_name,
                        Model.Properties.Resources.Numcreation_name));
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Docgroups);

            // The right is checked against the group's parent due. The root group "0." has no
            // parent, so it is checked against itself.
            if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Docgroups,
                    Docgroup.Due == "0." ? Docgroup.Due : IdentityHelper.GetParentDue(Docgroup.Due),
                    cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR",
                    TechRightNames.Docgroups);
            }
        }

        protected override Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State.IsAddOrUpdate())
            {
                // -1 is written only when the value is null, so the required check that follows
                // never fails for a missing base number.
                Numcreation["IsnNumBase"] ??= -1;

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(TypeNumcreation, (long?)Numcreation["IsnNumBase"], "IsnNumBase");
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(TypeNumcreation, (long?)Numcreation["YearNumber"], "YearNumber");
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(TypeNumcreation, (long?)Numcreation["CurrentNumber"], "CurrentNumber");

                // Only groups whose DocnumberFlag is exactly 1 accept these records, and null or
                // any other value throws. Deletions skip this whole block.
                if (Docgroup.DocnumberFlag is not 1)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("NUMCREATION_DOCGROUP_DOCNUMBER_FLAG_INVALID");
                }
            }

            return Task.CompletedTask;
        }
    }
}

/*
 * Mutation logic for IRubricCl records. Before a change it runs the classifier rights check and
 * requires the Rubrics technical right on the node above the record. After the change, when the
 * system parameters ask for unique rubric names, it rejects a ClassifName that is already present
 * in another record. Both failures are raised as BusinessLogicException through ErrorHelper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class RubricClMutationLogic : BaseMutationLogic
    {
        public RubricClMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            var rubricCl = (IRubricCl)entityEntry.Entity;
            ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Rubrics);
            // The right is checked on the parent of the record's Due, not on the record itself, so
            // the user needs the Rubrics right on the node that contains it.
            if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Rubrics, IdentityHelper.GetParentDue(rubricCl.Due), cancellationToken))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", TechRightNames.Rubrics);
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            var sysParms = await DataContextHelper.GetSysParmsAsync(cancellationToken);

            var rubricCl = (IRubricCl)entityEntry.Entity;

            // Null or empty names skip the duplicate search, so several records may be left
            // unnamed even when uniqueness is switched on.
            if (sysParms.UniqRubricCl() && !string.IsNullOrEmpty(rubricCl.ClassifName))
            {
                var hasDoubles = await DataContextHelper.EntityHasDoubleValueAsync<IRubricCl>(entityEntry, cancellationToken, nameof(IRubricCl.ClassifName));
                if (hasDoubles)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_HAS_DOUBLE_VALUE", rubricCl.ClassifName, Resources.RubricCl_ClassifName_name, Resources.RubricCl_name);
            }
        }
    }
}

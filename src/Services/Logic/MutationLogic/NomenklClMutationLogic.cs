/*
 * Enforces rights, required values and consistency rules when nomenclature classifier entries are
 * changed. CheckRightsAsync requires the DeloNomenkl technical right both in general and for the
 * entry's Due. ApplyPostLogicAsync validates required fields, demands an existing non-node
 * department on add or update, and blocks changing EDocument once registration journals or
 * document-group defaults point to the entry. ApplyLogicAfterAsync then fills an empty or zero
 * Weight from IsnLclassif.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <inheritdoc />
    public class NomenklClMutationLogic : BaseMutationLogic
    {
        /// <inheritdoc />
        public NomenklClMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <inheritdoc />
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var nomenklCl = (INomenklCl)entityEntry.Entity;

            // The general classifier right check runs first; the right is then checked for this
            // specific Due, so a user who holds the right but not for this Due still fails with
            // CLASSIF_NO_RIGHT_FOR.
            ClassifHelper.ClassifCheckRights(Context, TechRightDelo.DeloNomenkl);

            if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.DeloNomenkl, nomenklCl.Due, cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", TechRightNames.DeloNomenkl);
            }
        }

        /// <inheritdoc />
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        { 
            var nomenklCl = (INomenklCl)entityEntry.Entity; 

            // These validations run before any state test, so they apply to deletions as well as
            // to additions and updates.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<INomenklCl, string>(nomenklCl.Due, nameof(nomenklCl.Due));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<INomenklCl, string>(nomenklCl.NomNumber, nameof(nomenklCl.NomNumber));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<INomenklCl, long>(nomenklCl.YearNumber, nameof(nomenklCl.YearNumber), 0);

            if (entityEntry.State.IsAddOrUpdate())
            {
                // The department is resolved from the entry's reference; both a missing department
                // and one whose IsNode is nonzero are rejected, so only departments with IsNode 0
                // can own an entry.
                var department = await DataContextHelper.GetEntityFromReferenceAsync(nomenklCl, p => p.Department , cancellationToken);
                if (department == null)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_NOT_EXISTS");
                }
                if (department.IsNode != 0)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_IS_NODE");
                }
            }

            // Нельзя изменить электронный документ если есть записи в журнале с данной номенклатурой
            if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(INomenklCl.EDocument)))
            {
                // Only journal records of the Registration type count here; records of other types
                // that reference this entry do not block the change.
                if (await DataContext.Journals.AnyAsync(p => p.IsnNomenc == nomenklCl.IsnLclassif && p.RecType == JournalRecType.Registration, cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("NOMENKL_CL_EDOCUMENT_CHANGE_JOURNAL_EXISTS");
                }
            
                // Default values store the entry's key as text, so the key is compared via
                // ToString: an IsnLclassif of 4005 matches a Value of "4005" under either the
                // JOURNAL_ISN_NOMENC or the JOURNAL_ISN_NOMENC_W default.
                if (await DataContext.DocgroupCls.AnyAsync(p => p.DocDefaultValues.Any(d => d.Value == nomenklCl.IsnLclassif.ToString() && (d.DefaultId == "JOURNAL_ISN_NOMENC" || d.DefaultId == "JOURNAL_ISN_NOMENC_W")), cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("NOMENKL_CL_EDOCUMENT_CHANGE_DOCGROUP_EXISTS");
                }
            }
        }

        /// <inheritdoc />
        public override Task ApplyLogicAfterAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var nomenklCl = (INomenklCl)entityEntry.Entity;

            // On add or update, a null or zero Weight is replaced by the entry's own key; for
            // example, a null Weight with an IsnLclassif of 4005 gives a Weight of 4005, while an
            // explicit nonzero Weight is kept.
            if (entityEntry.State.IsAddOrUpdate() && 
                (!nomenklCl.Weight.HasValue || nomenklCl.Weight == 0))
            {
                nomenklCl.Weight = nomenklCl.IsnLclassif;
            }
            return Task.CompletedTask;
        }
    }
}

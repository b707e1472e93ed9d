/*
 * Applies business rules when a project executor record is added, changed or deleted.
 * ApplyPreLogicAsync stores the entity in the PrjExec field, records it in Entries and loads the
 * owning project card, so the rights check and the post logic read state that it sets.
 * CheckRightsAsync picks which permission applies, ApplyPostLogicAsync validates the record and
 * fills in its values, and ApplyLogicReverseAsync saves the project and then keeps the project's
 * folder item in step with the executor. Folder item handling and several checks are skipped when
 * the context carries CustomArgumentLogicFromTask.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class PrjExecMutationLogic : BasePrjMutationLogic
    {
        /// <summary>
        /// Executor entity being processed. It is assigned in ApplyPreLogicAsync and read by every
        /// later step, so it stays null until that step has run.
        /// </summary>
        protected IPrjExec PrjExec;

        public PrjExecMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }


        /// <summary>
        /// Files a new executor into the Exec folder of the cabinet that belongs to the executor's
        /// department, then saves. It passes PrjExec.IsnPrjExec, which ApplyPostLogicAsync takes
        /// from the sequence for an added entry. It does nothing when the base entry is not Added
        /// or when the change comes from a task.
        /// </summary>
        private async Task PrjExecCreateAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);
            if (baseEntry.State == EntityState.Added && Context.ContainsKey<CustomArgumentLogicFromTask>() == false)
            {
                var department = await DataContextHelper.GetDepartmentAsync(PrjExec.DuePerson, cancellationToken);

                await MutationHelper.Value.CheckAndAddPrjFolderItemAsync(
                    PrjExec.IsnPrj,
                    PrjExec.IsnPrjExec,
                    null,
                    department.Dep.IsnCabinet,
                    CabinetFolderKind.Exec,
                    cancellationToken);

                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// Mirrors the create step for deletions. It looks up the folder item by project and
        /// executor ids and, only when one exists, marks it deleted and saves.
        /// </summary>
        private async Task PrjExecRemoveAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);
            if (baseEntry.State == EntityState.Deleted && Context.ContainsKey<CustomArgumentLogicFromTask>() == false)
            {
                var prjFolderItemExists = await MutationHelper.Value.GetPrjFolderItemAsync(
                    PrjExec.IsnPrj,
                    PrjExec.IsnPrjExec,
                    null,
                    cancellationToken);
                if (prjFolderItemExists != null)
                {
                    DataContext.SetDeletedState(prjFolderItemExists);
                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
            }
        }

        /// <summary>
        /// Records the executor entry in Entries, where the create and remove steps look for the
        /// base entry. It then loads the project card and runs the executor checks, in that order.
        /// </summary>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            PrjExec = (IPrjExec)entityEntry.Entity;
            Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues, false));
            await InitPrjRcFromReferenceAsync("PrjRc", PrjExec, cancellationToken);
            SetExecs();

            await CheckExecsAsync(entityEntry, cancellationToken);
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Executors of a project card created in the same save need no rights check.
            if (PrjRcState == EntityState.Added)
            {
                return;
            }
            // A card whose CurrentFlag is switched from 0 to 1 also skips the check.
            if (PrjRcState == EntityState.Modified && OriginalPrjRc.CurrentFlag == 0 && PrjRc.CurrentFlag == 1)
            {
                return;
            }

            // Read access is demanded only when the card itself is not being changed.
            if (!PrjRcState.HasAnyChange() && !await PrjRcSecurityService.CanReadAsync(cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
            }

            // When the entry is modified and no field other than FolderFlag changed, the user
            // needs the ExecProject right for DuePerson. Any other change, and every addition or
            // deletion, needs manage-executor rights on the card returned by GetLastPrjRcAsync, or
            // on PrjRc when that returns null.
            if (entityEntry.State == EntityState.Modified && !entityEntry.AnyFieldsChangedExceptOf("FolderFlag"))
            {
                if (!await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.ExecProject, PrjExec.DuePerson, cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("PRJ_RC_NO_EXEC_PROJECT_RIGHT");
                }
            }
            else
            {
                var lastPrjRc = await PrjRcMutationLogic.GetLastPrjRcAsync(PrjRc, DataContext, DeloContext, cancellationToken);
                if (!await DataContextHelper.PrjRcSecurity(lastPrjRc ?? PrjRc).CanManageExecAsync(cancellationToken))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_4");
                }
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The department of DuePerson is loaded for every entry state, though only the Added
            // branch reads it.
            var department = await DataContextHelper.GetDepartmentAsync(PrjExec.DuePerson, cancellationToken);
            
            if (entityEntry.State == EntityState.Added)
            {
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IPrjExec, string>(PrjExec.DuePerson, "DuePerson");
                // A department record with IsNode 0 is rejected with the department-not-person
                // message, so DuePerson must point to a record whose IsNode is nonzero.
                if (department.Dep.IsNode == 0)
                {
                    throw new InvalidOperationException(string.Format(
                        SystemErrors.DEPARTMENT_NOT_PERSON,
                        Briraria.Delo.Platform.Storage.Model.Properties.Resources.PrjExec_DuePerson_name,
                        Briraria.Delo.Platform.Storage.Model.Properties.Resources.PrjExec_name));
                }

                // Executors added outside a task get IsExec 1, while task-created ones keep the
                // value they were given.
                if (Context.ContainsKey<CustomArgumentLogicFromTask>() == false)
                {
                    PrjExec.IsExec = 1;
                }

                // Duplicate check. The executors of a new card exist only in memory, so its
                // PrjExecs collection is searched for another entry with the same DuePerson. For
                // an existing card, EntityHasDoubleValueAsync checks IsExec 1 with IsnPrj and
                // DuePerson as the key columns.
                if (PrjRcState == EntityState.Added)
                {
                    if ((await DataContextHelper.GetCollectionAsync(PrjRc, p => p.PrjExecs, cancellationToken)).Any(p => p != PrjExec && p.DuePerson == PrjExec.DuePerson))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_63", Briraria.Delo.Platform.Storage.Model.Properties.Resources.PrjExec_name);
                    }
                }
                else if (await DataContextHelper.EntityHasDoubleValueAsync<IPrjExec>(entityEntry, "IsExec", 1L, cancellationToken, "IsnPrj", "DuePerson"))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_63", Briraria.Delo.Platform.Storage.Model.Properties.Resources.PrjExec_name);
                }

                // The key is drawn from seq_prj_exec only after the checks above pass, and
                // FolderFlag defaults to 1 when it is left null.
                PrjExec.IsnPrjExec = await DataContextHelper.GetSeqAsync("seq_prj_exec", cancellationToken);
                PrjExec.FolderFlag ??= 1;
            }
            
            // Runs for every entry state, so an update cannot change DuePerson.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, "DuePerson");

            if (entityEntry.State.IsAddOrUpdate())
            {
                if (PrjRc == null)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_NOT_FILLED, ResourceHelper<ResourceManagerWrapperDelo>.GetResource<IPrjExec>("IsnPrj")));
                }

                // Each permission flag is checked for the values 0 and 1. A new flag needs its own
                // line here.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.CanManageExec, "CanManageExec", 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.CanManageProcess, "CanManageProcess", 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.CanManageEndorse, "CanManageEndorse", 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.CanManageSign, "CanManageSign", 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.CanManageApproval, "CanManageApproval", 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.CanWorkWithPrj, "CanWorkWithPrj", 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.CanWorkWithFiles, "CanWorkWithFiles", 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.IsAuthor, "IsAuthor", 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjExec, long?>(PrjExec.FolderFlag, "FolderFlag", 0, 1);
            }

            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);
            // Mandatory-field rules for ISN_PERSON_EXE_M are skipped for changes that come from a
            // task.
            if (Context.ContainsKey<CustomArgumentLogicFromTask>() == false)
            {
                await ValidatePrjMandatoryRulesAsync(entityEntry, "ISN_PERSON_EXE_M", cancellationToken);
            }
            await DataContextHelper.DetachEntityIfDeletedAndNotInDbAsync<IPrjExec>(entityEntry, cancellationToken);
        }
        
        /// <summary>
        /// Saves the project first and then runs both folder steps. At most one of them acts,
        /// because the base entry cannot be both Added and Deleted.
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            await PrjSaveAsync(cancellationToken);
            await PrjExecCreateAsync(cancellationToken);
            await PrjExecRemoveAsync(cancellationToken);
        }
    }
}

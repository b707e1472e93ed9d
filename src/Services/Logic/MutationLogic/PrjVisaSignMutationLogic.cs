/*
 * Supplies the shared save-time logic for one project visa or signature entry, which concrete
 * subclasses build on. ApplyPreLogicAsync captures the entry and its original values into
 * PrjVisaSign and OriginalPrjVisaSign and loads the project (PrjRc) and SysParms, so the methods
 * that read those fields must run after it. PreValidateAsync and ValidateAsync fill defaults and
 * enforce the field rules, and ApplyPostLogicAsync assigns new keys. Several steps run once per
 * project, guarded by named logic states in DeloContext. The two straight EDS methods collect
 * signature records into _refFileEdsListForRemove, and the reverse methods delete and save them
 * later.
 */
using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using LinqKit;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public abstract class PrjVisaSignMutationLogic : BasePrjMutationLogic
{
    /// <summary>
    /// Attribute names read through the entity indexer, and HasViserSignerValue judges one of them
    /// at a time.
    /// </summary>
    protected static readonly string[] ViserSignerAttributes =
    {
        "RepDate",
        "SignType",
        "IsnVisaType",
        "RepText",
        "ReserveFolderFlag",
        "SysNote",
    };

    /// <summary>
    /// Logic-state key. CheckIfAllowFileChangeNeedToUpdate marks it StraightPassed when child
    /// propagation is needed, and SetAllowFileChangeChildAsync moves it to ReversePassed once the
    /// propagation is done.
    /// </summary>
    private const string SetAllowFileChangeChild = "PrjVisaMutationLogic_SetAllowFileChangeChildAsync";

    /// <summary>
    /// Logic-state keys kept per project, so each straight EDS collection step runs at most once
    /// per project even when several visa entries are saved together.
    /// </summary>
    private const string PrjApplyExecEdsLogic = "PrjVisaSignMutationLogic_PrjApplyExecEdsLogic";
    private const string PrjApplyEdsLogic = "PrjVisaSignMutationLogic_PrjApplyEdsLogic";
    /// <summary>
    /// Current entity and, for modified entries only, a snapshot of its original values. Both are
    /// set in ApplyPreLogicAsync.
    /// </summary>
    protected IPrjVisaSign PrjVisaSign;
    protected IPrjVisaSign OriginalPrjVisaSign;
    /// <summary>
    /// Signature records gathered by both straight EDS methods. Whichever reverse method runs first
    /// deletes the gathered records, saves and then replaces the list. The second one then finds
    /// the list empty.
    /// </summary>
    private List<IRefFileEds> _refFileEdsListForRemove = new();

    /// <summary>
    /// Supplies the user-list argument that PreValidateAsync passes to
    /// CheckDocgroupInUserListsAsync when it decides AllowFileChange for a new top-level entry.
    /// </summary>
    protected abstract long? PrjAllowFileEdit();

    public PrjVisaSignMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context)
    {
    }

    /// <summary>
    /// Reports whether the entry holds a meaningful value for one attribute, reading it through the
    /// entity indexer. Example: SignType None returns false and RepText "x" returns true.
    /// </summary>
    protected static bool HasViserSignerValue(IPrjVisaSign vs, string attr)
    {
        object val = vs[attr];
        if (attr == nameof(vs.SignType))
        {
            // A SignType of None counts as empty, even though the value itself is not null.
            var ssType = (VisaSignSignType?)val;
            if (ssType == VisaSignSignType.None)
            {
                return false;
            }
        }

        // A ReserveFolderFlag of Off also counts as empty. Every other attribute is judged only on
        // null.
        if (attr == nameof(vs.ReserveFolderFlag) && (long?)val == MsRvFolderFlagEnum.Off)
        {
            return false;
        }

        return val != null;
    }

    /// <summary>
    /// Deletes the stored SevReports rows of this project that belong to the organization of the
    /// due person's department.
    /// </summary>
    protected async Task RemoveSevReportsAsync(CancellationToken cancellationToken = default)
    {
        var department = await DataContextHelper.GetDepartmentAsync(PrjVisaSign.DuePerson, cancellationToken);
        // The organization's Due code is the filter key, so a department without one has nothing
        // to match and the method returns.
        if (string.IsNullOrEmpty(department.Dep.Contact?.OrganizCl?.Due))
        {
            return;
        }

        // Rows are read untracked and then marked deleted one by one. The save happens only when
        // at least one row was found.
        var sevReports = await DataContext.SevReports
                                          .Where(p => p.IsnDoc == PrjVisaSign.IsnPrj
                                                      && p.KindDoc == 7L
                                                      && p.IsnCitizen == null
                                                      && p.DueOrganiz == department.Dep.Contact.OrganizCl.Due)
                                          .AsNoTracking()
                                          .ToListAsync(cancellationToken);
        if (sevReports.Count > 0)
        {
            foreach (var sevReport in sevReports)
            {
                DataContext.SetDeletedState(sevReport);
            }

            await DataContext.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Straight step that queues the current user's signatures for removal when the project applies
    /// execution EDS and no visa entry remains waiting.
    /// </summary>
    protected async Task PrjApplyExecEdsLogicAsync(CancellationToken cancellationToken = default)
    {
        // Runs only while the state for this project is still default. The state is set to
        // StraightPassed at the end whether or not anything was queued, which also lets the
        // reverse step run.
        if (DeloContext.GetLogicState(PrjApplyExecEdsLogic, PrjRc) == default)
        {
            // Needs three things: ApplyExecEds active on the project, the
            // CustomArgumentPrjApplyExecEds argument in the context, and a pending added or
            // updated top-level entry whose WaitFlag is not Off.
            if (PrjRc.ApplyExecEds == AllowToAddFileEnum.ZActive
                && Context.ContainsKey<CustomArgumentPrjApplyExecEds>()
                && DataContext.ChangeTracker.Get<IPrjVisaSign>(p => p.State.IsAddOrUpdate())
                              .Any(p => p.DuePersonParent == null && p.WaitFlag != OnOffEnum.Off))
            {
                // The untracked query returns the saved database rows, not the pending changes, so
                // this check sees the visa list as it was before this save.
                var prjVisaSigns = await DataContext.PrjVisaSigns
                                                    .Where(p => p.IsnPrj == PrjRc.IsnPrj)
                                                    .AsNoTracking()
                                                    .ToListAsync(cancellationToken);
                // Queues removal when the project has no stored visa entries, or when every stored
                // one is top-level with WaitFlag Off.
                if (!prjVisaSigns.Any() || prjVisaSigns.All(p => p.DuePersonParent == null && p.WaitFlag == OnOffEnum.Off))
                {
                    // Only signatures of sign kind 1 made by the current user, on project files
                    // with no Category and ApplyEds 1.
                    var refFileEdsList = await DataContext.RefFileEds
                                                          .Include(p => p.RefFile)
                                                          .Where(p => p.RefFile.IsnRefDoc == PrjRc.IsnPrj
                                                                      && p.RefFile.KindDoc == 7L
                                                                      && p.RefFile.Category == null
                                                                      && p.RefFile.ApplyEds == 1
                                                                      && p.IsnSignKind == 1
                                                                      && p.IsnUser == UserId)
                                                          .AsNoTracking()
                                                          .ToListAsync(cancellationToken);
                    // Drops records already pending deletion in the tracker, so that no record is
                    // marked for deletion twice.
                    var refFileEdsExisting = refFileEdsList.Where(p => !DataContext.ChangeTracker.Get<IRefFileEds>(tr => tr.State == EntityState.Deleted)
                                                                                   .Any(tr => tr.IsnRefFileEds == p.IsnRefFileEds))
                                                          .ToList();

                    if (refFileEdsExisting.Any())
                    {
                        _refFileEdsListForRemove.AddRange(refFileEdsExisting);
                    }
                }
            }

            DeloContext.SetLogicState(PrjApplyExecEdsLogic, PrjRc, LogicState.StraightPassed);
        }
    }

    /// <summary>
    /// Straight step, active only when CustomArgumentPrjApplyEds is present. It queues those of the
    /// current user's signatures that match a stored visa entry of the same due person.
    /// </summary>
    protected async Task PrjApplyEdsLogicAsync(CancellationToken cancellationToken = default)
    {
        if (DeloContext.GetLogicState(PrjApplyEdsLogic, PrjRc) == default)
        {
            if (Context.TryGetValue<CustomArgumentPrjApplyEds>(out var customArgumentPrjApplyEds))
            {
                var prjVisaSigns = await DataContext.PrjVisaSigns
                                                    .Where(p => p.IsnPrj == PrjRc.IsnPrj)
                                                    .AsNoTracking()
                                                    .ToListAsync(cancellationToken);

                // Include is required: the in-memory filter below reads RefFile.Category, and an
                // untracked query would leave RefFile unloaded without it.
                var refFileEdsList = await DataContext.RefFileEds
                                                      .Include(p => p.RefFile)
                                                      .Where(p => p.RefFile.IsnRefDoc == PrjRc.IsnPrj
                                                                  && p.RefFile.KindDoc == 7L
                                                                  && (p.IsnSignKind == 1 || p.IsnSignKind == 2 || p.IsnSignKind == 3)
                                                                  && p.IsnUser == UserId)
                                                      .AsNoTracking()
                                                      .ToListAsync(cancellationToken);

                // A record is kept when it is not pending deletion and some visa entry with the
                // same DuePerson matches. Example for person A: if A's entry has Kind On, a kind 3
                // record with null Category is kept. A kind 1 record is kept only when its
                // Category is "A", and a kind 2 record is dropped.
                var refFileEdsList2 = refFileEdsList.Where(p => !DataContext.ChangeTracker.Get<IRefFileEds>(tr => tr.State == EntityState.Deleted)
                                                                             .Any(tr => tr.IsnRefFileEds == p.IsnRefFileEds)
                                                                 && prjVisaSigns.Any(vs =>
                                                                        {
                                                                            if (vs.DuePerson == p.DuePerson)
                                                                            {
                                                                                if ((vs.Kind == VisaSignKind.Off && p.IsnSignKind == 2 && p.RefFile.Category == null)
                                                                                    || (vs.Kind == VisaSignKind.On && p.IsnSignKind == 3 && p.RefFile.Category == null))
                                                                                {
                                                                                    return true;
                                                                                }

                                                                                if (p.IsnSignKind == 1)
                                                                                {
                                                                                    return p.RefFile.Category == vs.DuePerson;
                                                                                }

                                                                                return false;
                                                                            }

                                                                            return false;
                                                                        }))
                                                      .ToList();

                if (refFileEdsList2.Any())
                {
                    _refFileEdsListForRemove.AddRange(refFileEdsList2);
                }
            }

            DeloContext.SetLogicState(PrjApplyEdsLogic, PrjRc, LogicState.StraightPassed);
        }
    }

    /// <summary>
    /// Reverse counterpart of PrjApplyExecEdsLogicAsync. It acts only after the straight step has
    /// passed for this project, and it then moves the state to ReversePassed.
    /// </summary>
    protected async Task PrjApplyExecEdsLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        if (DeloContext.GetLogicState(PrjApplyExecEdsLogic, PrjRc) != LogicState.StraightPassed)
        {
            return;
        }

        if (_refFileEdsListForRemove.Any())
        {
            // Deletes everything in the shared list, including records queued by
            // PrjApplyEdsLogicAsync, and replaces the list so a later call finds nothing left to
            // delete.
            foreach (var delEds in _refFileEdsListForRemove)
            {
                DataContext.SetDeletedState(delEds);
            }

            await DataContext.SaveChangesAsync(cancellationToken);
            _refFileEdsListForRemove = new List<IRefFileEds>();
        }

        DeloContext.SetLogicState(PrjApplyExecEdsLogic, PrjRc, LogicState.ReversePassed);
    }

    /// <summary>
    /// Mirror of PrjApplyExecEdsLogicReverseAsync, keyed by the PrjApplyEds state. It deletes from
    /// the same shared list.
    /// </summary>
    protected async Task PrjApplyEdsLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        if (DeloContext.GetLogicState(PrjApplyEdsLogic, PrjRc) != LogicState.StraightPassed)
        {
            return;
        }

        if (_refFileEdsListForRemove.Any())
        {
            foreach (var delEds in _refFileEdsListForRemove)
            {
                DataContext.SetDeletedState(delEds);
            }

            await DataContext.SaveChangesAsync(cancellationToken);
            _refFileEdsListForRemove = new List<IRefFileEds>();
        }

        DeloContext.SetLogicState(PrjApplyEdsLogic, PrjRc, LogicState.ReversePassed);
    }

    /// <summary>
    /// Must run before any other step, since every later method reads PrjVisaSign, PrjRc or
    /// SysParms.
    /// </summary>
    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        PrjVisaSign = (IPrjVisaSign)entityEntry.Entity;
        if (entityEntry.State == EntityState.Modified)
        {
            // ToObject builds a detached object from the original values. Added and deleted
            // entries leave this field unassigned here, so ChangeRefFileCategoryAsync treats null
            // as "no original".
            OriginalPrjVisaSign = (IPrjVisaSign)entityEntry.OriginalValues.ToObject();
        }

        // Registers this entry as the base entry of the mutation, with both value sets.
        Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, isBase: true, entityEntry.OriginalValues, entityEntry.CurrentValues));

        // Ref RC
        await InitPrjRcFromReferenceAsync(nameof(PrjRc), PrjVisaSign, cancellationToken);

        SysParms = await DataContextHelper.GetSysParmsAsync(cancellationToken);
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // The read-rights check runs only when the project itself has no pending change, because
        // of the short-circuit; editing visas of a project that is being changed skips it.
        if (!PrjRcState.HasAnyChange() && (!await PrjRcSecurityService.CanReadAsync(cancellationToken)))
        {
            throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
        }

        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(IPrjVisaSign.DuePerson));
    }

    /// <summary>
    /// Overridable hook. Here it does nothing. ApplyPostLogicAsync calls it when an already set
    /// RepDate is changed.
    /// </summary>
    protected virtual async Task CheckVsDateProtectedAsync(CancellationToken cancellationToken = default)
    {
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (entityEntry.State == EntityState.Added)
        {
            // New entries get their key from the database sequence in post-logic, after validation
            // has passed.
            PrjVisaSign.IsnPrjVisaSign = await DataContextHelper.GetSeqAsync("seq_prj_visa_sign", cancellationToken);
        }

        if (entityEntry.State == EntityState.Modified)
        {
            if (entityEntry.AnyFieldsChanged(nameof(IPrjVisaSign.RepDate)))
            {
                // Only a change to an existing RepDate calls the hook. Setting a RepDate for the
                // first time, from null, does not.
                if (OriginalPrjVisaSign.RepDate != null)
                {
                    await CheckVsDateProtectedAsync(cancellationToken);
                }
            }
        }
    }

    /// <summary>
    /// Walks up the parent chain among tracked entries, matching DuePerson against DuePersonParent,
    /// and returns the topmost entry found. If no tracked parent exists, the entry itself is
    /// returned. The match ignores IsnPrj, and SingleOrDefault throws if two tracked entries share
    /// a DuePerson.
    /// </summary>
    private IPrjVisaSign GetHighestParentPrjVisaSign(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken)
    {
        var parentPrjVisaSign = DataContext.ChangeTracker.Entries<IPrjVisaSign>()
                                              .Select(e => e.Entity)
                                              .Where(v => v.DuePerson == prjVisaSign.DuePersonParent)
                                              .SingleOrDefault();
        if (parentPrjVisaSign == null)
        {
            return prjVisaSign;
        }
        else
        {
            return GetHighestParentPrjVisaSign(parentPrjVisaSign, cancellationToken);
        }
    }

    /// <summary>
    /// Fills defaults for new entries, requires DuePerson, keeps Kind unchanged, and rejects a
    /// second entry of the same due person in one project.
    /// </summary>
    protected async Task PreValidateAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (entityEntry.State.IsAddOrUpdate())
        {
            if (entityEntry.State == EntityState.Added)
            {
                if (PrjVisaSign.WaitFlag == null)
                {
                    PrjVisaSign.WaitFlag = OnOffEnum.Off;
                }

                if (PrjVisaSign.ReserveFolderFlag == null)
                {
                    PrjVisaSign.ReserveFolderFlag = MsRvFolderFlagEnum.Off;
                }

                // Only top-level entries get AllowFileChange here. Child entries keep the value
                // they came with, and SetAllowFileChangeChildAsync may later turn it off.
                if (string.IsNullOrEmpty(PrjVisaSign.DuePersonParent))
                {
                    var department = await DataContextHelper.GetDepartmentAsync(PrjVisaSign.DuePerson, cancellationToken);

                    // For a department without a contact, file change is active exactly when the
                    // project's document group appears in the user list chosen by
                    // PrjAllowFileEdit. A department with a contact always gets ZNotactive.
                    if (department.Dep.IsnContact == null)
                    {
                        if (await DataContextHelper.CheckDocgroupInUserListsAsync(PrjAllowFileEdit(), PrjRc.DueDocgroup, cancellationToken))
                        {
                            PrjVisaSign.AllowFileChange = AllowToAddFileEnum.ZActive;
                        }
                        else
                        {
                            PrjVisaSign.AllowFileChange = AllowToAddFileEnum.ZNotactive;
                        }
                    }
                    else
                    {
                        PrjVisaSign.AllowFileChange = AllowToAddFileEnum.ZNotactive;
                    }
                }
            }

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(IPrjVisaSign.Kind));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(PrjVisaSign.DuePerson, nameof(PrjVisaSign.DuePerson));

            // Проверяет, есть ли такой визирующий в проекте.
            if (PrjRcState == EntityState.Added)
            {
                // A new project has no stored rows yet, so duplicates are searched in its loaded
                // collection, excluding this entry itself.
                if ((await DataContextHelper.GetCollectionAsync<IPrjRc, IPrjVisaSign>(PrjRc, p => p.PrjVisaSigns, cancellationToken))
                    .Any(p => p != PrjVisaSign && p.DuePerson == PrjVisaSign.DuePerson))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_107", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
            else
            {
                // An existing project checks the pair (IsnPrj, DuePerson) with the helper instead.
                // Both branches raise TASK_107 with the project number and its date in
                // day.month.year form.
                if (await DataContextHelper.EntityHasDoubleValueAsync<IPrjVisaSign>(entityEntry, cancellationToken, nameof(IPrjVisaSign.IsnPrj), nameof(IPrjVisaSign.DuePerson)))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_107", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }
    }

    /// <summary>
    /// Main rule check. It runs the WaitFlag guard, then the field rules for added or modified
    /// entries, then the deletion guard for protected visas.
    /// </summary>
    protected async Task ValidateAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // 7. Нельзя ставить или удалять %Подписать на согласование для %Подразделение
        if (PrjVisaSign.WaitFlag == OnOffEnum.Off)
        {
            if (entityEntry.State == EntityState.Unchanged || entityEntry.State == EntityState.Modified)
            {
                // Raises TASK_165 when the entity's own IsModified check reports a WaitFlag change
                // that the EF entry does not mark as a modified property.
                if (PrjVisaSign.IsModified(p => p.WaitFlag) && !entityEntry.Property(nameof(PrjVisaSign.WaitFlag)).IsModified)
                {
                    var department = await DataContextHelper.GetDepartmentAsync(PrjVisaSign.DuePerson, cancellationToken);
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_165", department.Dep.ClassifName);
                }
            }
        }

        // Проверки только для добавляемых и изменяемых
        if (entityEntry.State.IsAddOrUpdate())
        {
            var department = await DataContextHelper.GetDepartmentAsync(PrjVisaSign.DuePerson, cancellationToken);
            // The due person's department must not have IsNode 0. The parent check further down
            // applies the same test to DuePersonParent.
            if (department.Dep.IsNode == 0)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.DEPARTMENT_NOT_PERSON, Resources.PrjVisaSign_DuePerson_name, Resources.PrjVisaSign_name));
            }

            // Изменение коллеги запрещено
            if (entityEntry.State == EntityState.Modified)
            {
                if (entityEntry.AnyFieldsChanged(nameof(PrjVisaSign.DuePerson)))
                {
                    // Any failure inside this block is turned into COLUMN_CHANGE by the catch,
                    // including a failed lookup of the department or contact. Example: an original
                    // contact 10 of organization 10 may move to contact 11 of organization 10, but
                    // not to one of organization 12.
                    try
                    {
                        var isnDepOrigecd = (string)entityEntry.OriginalValues[nameof(PrjVisaSign.DuePerson)];
                        var depOrig = (await DataContextHelper.GetDepartmentAsync(isnDepOrigecd, cancellationToken)).Dep;
                        var contactOrig = await DataContextHelper.GetEntityFromReferenceAsync<IDepartment, IContact>(depOrig, p => p.Contact, cancellationToken);
                        // The original contact must be the organization itself (IsnContact equal
                        // to IsnOrganiz).
                        if (contactOrig.IsnContact != contactOrig.IsnOrganiz)
                        {
                            throw new Exception();
                        }

                        var contactEdit = await DataContextHelper.GetEntityFromReferenceAsync<IDepartment, IContact>(department.Dep, p => p.Contact, cancellationToken);

                        // Если организация
                        if (contactOrig.IsnOrganiz != contactEdit.IsnOrganiz)
                        {
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_CHANGE, Resources.PrjVisaSign_DuePerson_name, Resources.PrjVisaSign_name));
                    }
                }
            }
            // end проверки на коллег

            // Проверка на визирование в подчинённом подразделении
            if (!string.IsNullOrEmpty(PrjVisaSign.DuePersonParent))
            {
                // A child entry can't be a signer (Kind On), and its parent must be a person.
                if (PrjVisaSign.Kind == VisaSignKind.On)
                {
                    throw new InvalidOperationException(SystemErrors.PRJ_VISA_SIGN_SIGN_DUE_PERSON_PARENT_FILLED);
                }

                var department1 = (await DataContextHelper.GetDepartmentAsync(PrjVisaSign.DuePersonParent, cancellationToken)).Dep;
                if (department1.IsNode == 0)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.DEPARTMENT_NOT_PERSON, Resources.PrjVisaSign_DuePersonParent_name, Resources.PrjVisaSign_name));
                }

                var parentPrjVisaSign = await DataContextHelper.GetParentPrjVisaSignAsync(PrjVisaSign, cancellationToken);

                // A parent that is pending deletion in this same save counts as missing.
                if (parentPrjVisaSign != null
                    && DataContext.ChangeTracker.Get<IPrjVisaSign>(p => p.State == EntityState.Deleted)
                                  .Any(p => p.IsnPrj == parentPrjVisaSign.IsnPrj && p.DuePerson == parentPrjVisaSign.DuePerson))
                {
                    parentPrjVisaSign = null;
                }

                if (parentPrjVisaSign is null)
                {
                    throw new InvalidOperationException(SystemErrors.PRJ_VISA_SIGN_PARENT_NOT_FOUND);
                }
            }

            // A waiting entry needs WeightSnd and either Term or TermDate. A non-waiting entry has
            // all four term fields cleared.
            if (PrjVisaSign.WaitFlag != OnOffEnum.Off)
            {
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(PrjVisaSign.WeightSnd, nameof(PrjVisaSign.WeightSnd));
                if (PrjVisaSign.Term == null && PrjVisaSign.TermDate == null)
                {
                    throw new InvalidOperationException(SystemErrors.PRJ_VISA_SIGN_TERM_NOT_FILLED);
                }
            }
            else
            {
                if (PrjVisaSign.WeightSnd != null)
                {
                    PrjVisaSign.WeightSnd = null;
                }

                if (PrjVisaSign.Term != null)
                {
                    PrjVisaSign.Term = null;
                }

                if (PrjVisaSign.ReceiveDate != null)
                {
                    PrjVisaSign.ReceiveDate = null;
                }

                if (PrjVisaSign.TermDate != null)
                {
                    PrjVisaSign.TermDate = null;
                }
            }

            // 8. Изменяется галка согласовывает полностью и визирующий не завершил визирование
            if (entityEntry.State == EntityState.Modified)
            {
                // When WaitFlag was already on and stays unchanged, setting or editing TermDate
                // restamps ReceiveDate with the database's UTC time.
                if (PrjVisaSign.WaitFlag > OnOffEnum.Off && !entityEntry.AnyFieldsChanged(nameof(PrjVisaSign.WaitFlag)))
                {
                    if (PrjVisaSign.TermDate != null && entityEntry.AnyFieldsChanged(nameof(PrjVisaSign.TermDate)))
                    {
                        PrjVisaSign.ReceiveDate = await DbDateTime.UtcNowAsync(cancellationToken);
                    }
                }
            }

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjVisaSign, long?>(PrjVisaSign.TermFlag, nameof(PrjVisaSign.TermFlag), new long?[] { 0, 1, 2 });

            // 15. при сохранении даты визы, у него обнольняются милисекунды
            if (PrjVisaSign.RepDate != null)
            {
                if (entityEntry.State == EntityState.Added || (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(PrjVisaSign.RepDate))))
                {
                    // Drops seconds and milliseconds and marks the value as UTC. Example:
                    // 14:37:52.123 becomes 14:37:00. Untouched existing dates are not rewritten.
                    PrjVisaSign.RepDate = new DateTime(PrjVisaSign.RepDate.Value.Year, PrjVisaSign.RepDate.Value.Month, PrjVisaSign.RepDate.Value.Day, PrjVisaSign.RepDate.Value.Hour, PrjVisaSign.RepDate.Value.Minute, 0, DateTimeKind.Utc);
                }
            }

            // Defaulting to None lets a non-signer entry pass the rule below, which requires
            // SignType None for that kind.
            if (PrjVisaSign.SignType == null)
            {
                PrjVisaSign.SignType = VisaSignSignType.None;
            }

            // Signers need a valid SignType, which may not be None once RepDate is set, and no
            // IsnVisaType. Other entries need SignType None and, once RepDate is set, an
            // IsnVisaType.
            if (PrjVisaSign.Kind == VisaSignKind.On)
            {
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(entityEntry, nameof(PrjVisaSign.SignType));
                if (PrjVisaSign.RepDate != null)
                {
                    if (PrjVisaSign.SignType == VisaSignSignType.None)
                    {
                        throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_NOT_FILLED, Resources.PrjVisaSign_SignType_name, Resources.PrjVisaSign_name));
                    }
                }

                if (PrjVisaSign.IsnVisaType != null)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_FILLED_INVALID, Resources.PrjVisaSign_IsnVisaType_name, Resources.PrjVisaSign_name));
                }
            }
            else
            {
                if (PrjVisaSign.SignType != VisaSignSignType.None)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_FILLED_INVALID, Resources.PrjVisaSign_SignType_name, Resources.PrjVisaSign_name));
                }

                if (PrjVisaSign.RepDate != null)
                {
                    if (PrjVisaSign.IsnVisaType == null)
                    {
                        throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_NOT_FILLED, Resources.PrjVisaSign_IsnVisaType_name, Resources.PrjVisaSign_name));
                    }
                }
            }

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjVisaSign, long?>(PrjVisaSign.ReserveFolderFlag, nameof(PrjVisaSign.ReserveFolderFlag), new long?[] { MsRvFolderFlagEnum.Off, MsRvFolderFlagEnum.On });

            DataContextHelper.PrjVisaSignFunctions.CheckProtComment(PrjVisaSign);
        }

        // Guard for deleting a dated visa on its own, applied only when the project stays and
        // SysParms reports visas as protected.
        if (entityEntry.State == EntityState.Deleted && PrjRcState != EntityState.Deleted && SysParms.PrjVisaProtected())
        {
            if (PrjVisaSign.RepDate != null)
            {
                // Проверяем что имеем дело с супервизором, т.е. визиром у которого нет родителя.
                var highestParentPrjVisaSign = GetHighestParentPrjVisaSign(PrjVisaSign, cancellationToken);
                if (!Context.ContainsKey<CustomArgumentDeleteChildPrjVisaSign>())
                {
                    // Without CustomArgumentDeleteChildPrjVisaSign, the deletion passes only when
                    // the top of the tracked chain is also being deleted and has no RepDate.
                    // Example: a dated top-level entry is its own top, so its RepDate is set and
                    // it fails with TASK_94.
                    if (highestParentPrjVisaSign == null
                        || DataContext.Entry(highestParentPrjVisaSign).State != EntityState.Deleted
                        || highestParentPrjVisaSign.RepDate != null)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_94");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only when CheckIfAllowFileChangeNeedToUpdate flagged the project, then moves the state
    /// to ReversePassed so it runs only once.
    /// </summary>
    protected async Task SetAllowFileChangeChildAsync(CancellationToken cancellationToken = default)
    {
        if (DeloContext.GetLogicState(SetAllowFileChangeChild, PrjRc) == LogicState.StraightPassed)
        {
            var prjVisaSigns = (await DataContextHelper.GetCollectionAsync<IPrjRc, IPrjVisaSign>(PrjRc, p => p.PrjVisaSigns, cancellationToken))
                               .Where(p => DataContext.Entry(p).State != EntityState.Deleted)
                               .ToList();

            var childVisaSigns = prjVisaSigns.Where(p => !string.IsNullOrEmpty(p.DuePersonParent)).ToList();

            if (childVisaSigns.Any())
            {
                // Each call removes at least the picked child from childVisaSigns, since it has a
                // parent, so the loop always ends.
                while (childVisaSigns.Any())
                {
                    var childVisaSign = childVisaSigns.First();
                    SetAllowFileChangeChildRecursive(childVisaSign, prjVisaSigns, childVisaSigns);
                }

                await DataContext.SaveChangesAsync(cancellationToken);
            }

            DeloContext.SetLogicState(SetAllowFileChangeChild, PrjRc, LogicState.ReversePassed);
        }
    }

    /// <summary>
    /// Settles the parent before the child, so a change at the top flows down. Example: in a chain
    /// A (ZNotactive), B (ZActive), C (ZActive), handling C first fixes B from A and then C from B,
    /// which leaves both ZNotactive.
    /// </summary>
    private void SetAllowFileChangeChildRecursive(IPrjVisaSign visaSign, List<IPrjVisaSign> visaSigns, List<IPrjVisaSign> childVisaSigns)
    {
        if (!String.IsNullOrEmpty(visaSign.DuePersonParent))
        {
            // Ancestors visited on the way up are removed too, so they are not handled again by
            // the outer loop.
            childVisaSigns.Remove(visaSign);
        }

        var parentVisaSign = visaSigns.FirstOrDefault(p => p.DuePerson == visaSign.DuePersonParent);
        if (parentVisaSign == null)
        {
            // A parent missing from the non-deleted list leaves this entry unchanged.
            return;
        }

        SetAllowFileChangeChildRecursive(parentVisaSign, visaSigns, childVisaSigns);

        if (parentVisaSign.AllowFileChange == AllowToAddFileEnum.ZNotactive && visaSign.AllowFileChange == AllowToAddFileEnum.ZActive)
        {
            // Tracking the entry first makes the new value part of the SaveChangesAsync that
            // follows.
            DataContext.EnsureTracked(visaSign);
            visaSign.AllowFileChange = AllowToAddFileEnum.ZNotactive;
        }
    }

    /// <summary>
    /// Decides once per project whether child propagation is needed. For a new project it returns
    /// without setting any state, so SetAllowFileChangeChildAsync then does nothing.
    /// </summary>
    protected void CheckIfAllowFileChangeNeedToUpdate()
    {
        if (DeloContext.GetLogicState(SetAllowFileChangeChild, PrjRc) != default)
        {
            return;
        }

        if (PrjRcState == EntityState.Added)
        {
            return;
        }

        // Propagation is needed when an entry is added, or when an entry's AllowFileChange or
        // DuePersonParent has changed.
        if (DataContext.ChangeTracker.Get<IPrjVisaSign>(p => p.State == EntityState.Added ||
                                                             (p.State == EntityState.Modified && p.AnyFieldsChanged(nameof(PrjVisaSign.AllowFileChange), nameof(PrjVisaSign.DuePersonParent))))
                       .Any())
        {
            DeloContext.SetLogicState(SetAllowFileChangeChild, PrjRc, LogicState.StraightPassed);
        }
        else
        {
            DeloContext.SetLogicState(SetAllowFileChangeChild, PrjRc, LogicState.ReversePassed);
        }
    }

    /// <summary>
    /// Keeps the Category of this entry's kind 5 files equal to its DuePerson after a due-person
    /// change. PrjApplyEdsLogicAsync matches kind 1 signatures on that same Category.
    /// </summary>
    private async Task ChangeRefFileCategoryAsync(CancellationToken cancellationToken = default)
    {
        // A missing snapshot (the entry was not modified) or an unchanged DuePerson means there is
        // nothing to update.
        if (OriginalPrjVisaSign is null || OriginalPrjVisaSign.DuePerson == PrjVisaSign.DuePerson)
        {
            return;
        }

        var refFiles = await DataContextHelper.GetRefFileListAsync(PrjVisaSign, nameof(IPrjVisaSign.IsnPrjVisaSign), 5L, cancellationToken);
        if (!refFiles.Any())
        {
            return;
        }

        foreach (var refFile in refFiles)
        {
            DataContext.EnsureTracked(refFile);
            refFile.Category = PrjVisaSign.DuePerson;
        }

        await DataContext.SaveChangesAsync(cancellationToken);
    }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        await ChangeRefFileCategoryAsync(cancellationToken);
    }

    /// <summary>
    /// Deletes every signature record on this project's files that belongs to the entry's due
    /// person, except the ids listed in CustomArgumentSignFiles.
    /// </summary>
    protected async Task RemoveSignsAsync(CancellationToken cancellationToken = default)
    {
        var signListQuery = DataContext.RefFileEds.Where(p => p.RefFile.IsnRefDoc == PrjVisaSign.IsnPrj
                                                              && p.RefFile.KindDoc == 7L
                                                              && p.DuePerson == PrjVisaSign.DuePerson);

        if (Context.TryGetValue<CustomArgumentSignFiles>(out var signFilesCustomArgument)
            && signFilesCustomArgument.isnEdsExcluded.NullableAny())
        {
            signListQuery = signListQuery.Where(signFilesCustomArgument.isnEdsExcluded, key => p => p.IsnRefFileEds != key);
        }

        var signList = await signListQuery.AsNoTracking().ToListAsync(cancellationToken);

        if (signList.NullableAny())
        {
            foreach (var sign in signList)
            {
                DataContext.SetDeletedState(sign);
            }

            // The save runs with CustomArgumentIgnoreEdsDeleteDenied added to its context.
            await SaveChangesAsync(context =>
            {
                context.AddArgument(new CustomArgumentIgnoreEdsDeleteDenied());
            }, cancellationToken);
        }
    }
}

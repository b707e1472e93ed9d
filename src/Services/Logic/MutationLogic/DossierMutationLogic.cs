/*
 * Applies the business rules for saving a dossier entity: validation, permission checks,
 * numbering, the owner's access entry, protocol records, and merging other dossiers into one.
 * ApplyPreLogicAsync stores the entity in _dossier, and every later stage reads that field, so it
 * has to run first. ApplyPostLogicAsync assigns the number and free number on insert and sets two
 * flags that ApplyLogicReverseAsync consumes to create or repair the owner ACL row.
 * ApplyLogicReverseAsync also releases a reserved number after an insert and cleans up after a
 * delete. When a CustomArgumentDossierJoin is in the context, it moves the docs, projects, rubrics
 * and ACLs of the listed dossiers into the main dossier and then deletes the listed dossiers.
 */
using System;
using System.Collections.Generic;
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
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;


namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
/// Holds state for a single dossier across the stages: _dossier is one field, and
/// ApplyLogicReverseAsync expects exactly one base entry in Entries.
/// </summary>
public class DossierMutationLogic : BaseMutationLogic {
    /// <summary>
    /// Set in ApplyPreLogicAsync. It is null until then, so the other stages depend on that call
    /// having run.
    /// </summary>
    private IDossier _dossier;
    /// <summary>
    /// Set in ApplyPostLogicAsync when the owner department has no ACL row on the dossier.
    /// ApplyLogicReverseAsync reads it to add one.
    /// </summary>
    private bool _needToCreateOwnerAcl;
    /// <summary>
    /// Set in ApplyPostLogicAsync when the owner department has an ACL row without OwnerFlag 1.
    /// ApplyLogicReverseAsync reads it to promote that row.
    /// </summary>
    private bool _needToUpdateOwnerAcl;

    public DossierMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default) {
        _dossier = (IDossier)entityEntry.Entity;
        // Records the entry with its original and current values. The true flag marks the entry
        // that ApplyLogicReverseAsync later finds with Single(p => p.IsBase).
        Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues));

        if (entityEntry.State.IsAddOrUpdate()) {
            // DueOwner is checked here because CheckRightsAsync and ApplyPostLogicAsync both look
            // up rights and departments by it.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDossier, string>(_dossier.DueOwner, nameof(_dossier.DueOwner));
        }

        // The joined dossiers are all deleted in ApplyLogicReverseAsync. An empty list would make
        // the join a no-op, and listing the main dossier would delete the merge target, so both
        // cases are rejected up front.
        if (Context.TryGetValue(out CustomArgumentDossierJoin join)) {
            if (join.isnDossiersForJoin.Length == 0)
                throw new InvalidOperationException(SystemErrors.DOSSIER_JOIN_EMPTY_DOS);
            if (join.isnDossiersForJoin.Any(p => p == join.isnDossier))
                throw new InvalidOperationException(SystemErrors.DOSSIER_JOIN_EQUAL_DOS);
        }

        return Task.CompletedTask;
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default) {
        // An insert needs the AddDossier right twice: once in general and once for the chosen
        // owner department.
        if (entityEntry.State == EntityState.Added) {
            if (!User.HasDeloRight(AbsoluteRightDelo.AddDossier)) {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.AddDossier);
            }
            if (!await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.AddDossier, _dossier.DueOwner, cancellationToken)) {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_FOR", AbsoluteRightNames.AddDossier, TechRightNames.Departments);
            }
        } else {
            DossierSecurityService security = DataContextHelper.DossierSecurity(_dossier);
            // This join ownership check runs before the early return for owners below. Even the
            // owner of this dossier must own the main dossier and every dossier being joined.
            if (Context.TryGetValue(out CustomArgumentDossierJoin join)) {
                IDossier mainDos = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDossier>(join.isnDossier, cancellationToken);
                if (!await DataContextHelper.DossierSecurity(mainDos).IsOwnerAsync(cancellationToken))
                    throw BusinessErrorLoc<BusinessLogicException>("DOSSIER_JOIN_NO_OWNER");
                foreach (long isnDos in join.isnDossiersForJoin) {
                    IDossier dos = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDossier>(isnDos, cancellationToken);
                    if (!await DataContextHelper.DossierSecurity(dos).IsOwnerAsync(cancellationToken))
                        throw BusinessErrorLoc<BusinessLogicException>("DOSSIER_JOIN_NO_OWNER");
                }
            }
            // An owner may modify or delete without the further checks. A non-owner can never
            // delete, and needs the edit right to modify.
            if (await security.IsOwnerAsync(cancellationToken)) {
                return;
            }
            if (entityEntry.State == EntityState.Deleted) {
                throw BusinessErrorLoc<BusinessLogicException>("DOSSIER_NO_DELETE_RIGHT");
            }
            if (entityEntry.State == EntityState.Modified) {
                if (!await security.CanEditReqAsync(cancellationToken)) {
                    throw BusinessErrorLoc<BusinessLogicException>("DOSSIER_NO_EDIT_REQ_RIGHT");
                }
                if (entityEntry.AnyFieldsChanged(nameof(_dossier.DueOwner))) {
                    if (!await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.WorkWithDossier,
                            (string)entityEntry.OriginalValues[nameof(_dossier.DueOwner)], cancellationToken)) {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_FOR",
                            AbsoluteRightNames.WorkWithDossier, TechRightNames.Departments);
                    }
                }
            }
        }
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default) {
        if (entityEntry.State.IsAddOrUpdate()) {
            // SingleOrDefault throws if the owner department has more than one ACL row on this
            // dossier. No row leads to create, a row with OwnerFlag other than 1 leads to update,
            // and a row already flagged as owner needs nothing.
            IDosAcl ownerAcl = (await DataContextHelper.GetCollectionAsync<IDossier, IDosAcl>(_dossier,
                p => p.DosAcls, cancellationToken)).SingleOrDefault(p => p.DueDep == _dossier.DueOwner);
            if (ownerAcl == null) {
                _needToCreateOwnerAcl = true;
            } else if (ownerAcl.OwnerFlag != 1) {
                _needToUpdateOwnerAcl = true;
            }
        }

        if (entityEntry.State == EntityState.Added) {
            var owner = await DataContextHelper.GetDepartmentAsync(_dossier.DueOwner, cancellationToken);
            if (owner == null)
                throw new InvalidOperationException(SystemErrors.DOSSIER_OWNER_NOT_FOUND);
            // Only a department whose Dep has IsNode equal to 1 can own a dossier. A missing
            // department or a non-node fails before any number is assigned.
            if (owner.Dep.IsNode != 1)
                throw new InvalidOperationException(SystemErrors.DOSSIER_OWNER_NOT_NODE);
            // ownerParent supplies both the IsnNode that numbering is kept under and the
            // DepartmentIndex used as the free number prefix.
            IDepartment ownerParent = await DataContextHelper.GetDepartmentWithNumcreationFlagAsync(owner.Dep, cancellationToken);
            // A null or zero OrderNum asks GetDosNum2Async for the next number for that node and
            // the year of DossierDate.
            if (_dossier.OrderNum is null or 0) {
                _dossier.OrderNum = await DataContextHelper.GetDosNum2Async(ownerParent.IsnNode!.Value, _dossier.DossierDate.Year, cancellationToken);
            } else {
                // A preset number is accepted only if DosNumcreations holds a reservation for the
                // same node (compared as a string), year, number and session id. Without a session
                // id the check is skipped.
                string? islSid = DataContextHelper.GetBrirariaSessionId();
                if (!string.IsNullOrEmpty(islSid)) {
                    string isnNode = ownerParent.IsnNode.ToString()!;
                    if (!await DataContext.DosNumcreations.Where(dn =>
                            dn.BaseId == isnNode
                            && dn.YearNumber == _dossier.DossierDate.Year
                            && dn.CurrentNumber == _dossier.OrderNum
                            && dn.UserId == islSid //если есть вожможность последовательной регистрации с нескольких рабочих мест и записывать пользователей сессии (BLUE20130102-1319)
                    ).AnyAsync(cancellationToken)) {
                        throw BusinessErrorLoc<BusinessLogicException>("NUMCREATION_NOT_RESERVED");
                    }
                }
            }

            // A free number the caller supplied is kept. Otherwise it is built as index, number
            // and short date; for example index "01", number 15 gives "01-15-" plus the date in
            // the current culture's short pattern, and an empty index gives "15-" plus the date.
            if (string.IsNullOrEmpty(_dossier.FreeNum)) {
                string freeNumPrefix = ownerParent.DepartmentIndex;
                if (!string.IsNullOrEmpty(freeNumPrefix))
                    freeNumPrefix = freeNumPrefix + '-';
                _dossier.FreeNum = $"{freeNumPrefix}{_dossier.OrderNum}-{_dossier.DossierDate:d}";
            }
        }

        if (entityEntry.State.IsAddOrUpdate()) {
            // Upper-case copy used for searching, refreshed with the number.
            _dossier.FreeNumSearch = _dossier.FreeNum?.ToUpper();
            // Both checks run after numbering, so on insert they see the generated values. On
            // update they reject a FreeNum or OrderNum that was cleared.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDossier, string>(_dossier.FreeNum, nameof(_dossier.FreeNum));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDossier, long?>(_dossier.OrderNum, nameof(_dossier.OrderNum));
        }
    }

    protected override Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default) {
        if (entityEntry.State == EntityState.Added) {
            // The key is passed as a lambda so it is read when the protocol record is written, not
            // now, while a new dossier may not have its key yet.
            ProtWrite.Write(_dossier, "DOS", "I", "I",
                    "BAS", null,
                    () => _dossier.IsnDossier);
        } else if (entityEntry.State == EntityState.Modified) {
            // A modification is logged only if the number, date, title or note changed. The record
            // holds the original values from GetOriginalEntity followed by the current ones.
            if (entityEntry.AnyFieldsChanged(nameof(_dossier.FreeNum), nameof(_dossier.DossierDate), nameof(_dossier.Title), nameof(_dossier.Note))) {
                IDossier oldDossier = DataContextHelper.GetOriginalEntity(_dossier);
                string protComment1 = $"{ProtMessages.Was} {ProtMessages.Number} '{oldDossier.FreeNum}', {ProtMessages.DateFrom} '{oldDossier.DossierDate:d}', {ProtMessages.Title} '{oldDossier.Title}', {ProtMessages.Comment} '{oldDossier.Note}'";
                string protComment2 = $"{ProtMessages.Became} {ProtMessages.Number} '{_dossier.FreeNum}', {ProtMessages.DateFrom} '{_dossier.DossierDate:d}', {ProtMessages.Title} '{_dossier.Title}', {ProtMessages.Comment} '{_dossier.Note}'";
                ProtWrite.Write(_dossier, "DOS", "U",
                        "U", "BAS", _dossier.IsnDossier, null,
                        protComment1 + "; " + protComment2);
            }
        }
        if (entityEntry.State == EntityState.Deleted) {
            // A delete is logged with the free number and the short date, formatted through
            // ProtMessages.DocNumber.
            string protComment = string.Format(ProtMessages.DocNumber, _dossier.FreeNum, _dossier.DossierDate.ToString("d"));
            ProtWrite.Write(_dossier, "DOS", "D", "D", "DEL", _dossier.IsnDossier, null,
                protComment);
        }
        return Task.CompletedTask;
    }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default) {
        // Single throws unless ApplyPreLogicAsync added exactly one base entry.
        MutationEntry baseEntry = Entries.Single(p => p.IsBase);

        if (_needToCreateOwnerAcl || _needToUpdateOwnerAcl) {
            IEnumerable<IDosAcl> acls = await DataContextHelper.GetCollectionAsync<IDossier, IDosAcl>(_dossier,
                p => p.DosAcls, cancellationToken);
            // Any current owner row loses OwnerFlag first, for example the previous owner's row
            // after DueOwner changed. SingleOrDefault throws if two rows carry the flag.
            IDosAcl ownerAcl = acls.SingleOrDefault(p => p.OwnerFlag == 1);
            if (ownerAcl != null) {
                DataContext.EnsureTracked(ownerAcl);
                ownerAcl.OwnerFlag = 0;
            }
            // The two flags are exclusive because ApplyPostLogicAsync sets them in an if/else. A
            // new row gets OwnerFlag 1 and the rights "ULA".
            if (_needToCreateOwnerAcl) {
                IDosAcl newOwnerAcl = DataContext.CreateDosAcl();
                newOwnerAcl.IsnDossier = _dossier.IsnDossier;
                newOwnerAcl.Dossier = _dossier;
                newOwnerAcl.DueDep = _dossier.DueOwner;
                newOwnerAcl.OwnerFlag = 1;
                newOwnerAcl.Rights = "ULA";
                DataContext.SetAddedState(newOwnerAcl);
            }
            if (_needToUpdateOwnerAcl) {
                // Single is used because ApplyPostLogicAsync already found exactly one row for the
                // owner department.
                IDosAcl updOwnerAcl = acls.Single(p => p.DueDep == _dossier.DueOwner);
                DataContext.EnsureTracked(updOwnerAcl);
                updOwnerAcl.OwnerFlag = 1;
                updOwnerAcl.Rights = "ULA";
            }
            // Saved at once, so the owner ACL changes are stored before the numbering and join
            // steps below.
            await SaveChangesAsync(cancellationToken: cancellationToken);
        }

        if (baseEntry.State == EntityState.Added) {
            // After an insert with a number, the reservation row is removed by the same node,
            // year, number and session conditions that ApplyPostLogicAsync checked.
            if (_dossier.OrderNum > 0) {
                string? islSid = DataContextHelper.GetBrirariaSessionId();
                Department depOwner = await DataContextHelper.GetDepartmentAsync(_dossier.DueOwner, cancellationToken);
                IDepartment ownerParent = await DataContextHelper.GetDepartmentWithNumcreationFlagAsync(depOwner.Dep,
                    cancellationToken);
                string isnNode = ownerParent.IsnNode.ToString()!;
                await DataContext.DosNumcreations.Where(dn =>
                        dn.BaseId == isnNode && dn.YearNumber == _dossier.DossierDate.Year && dn.CurrentNumber == _dossier.OrderNum && dn.UserId == islSid).ExecuteDeleteAsync(cancellationToken); //освобождаем зарезервированный номер
            }
        }
        if (baseEntry.State == EntityState.Deleted) {
            await DataContext.RefUfolders.Where(p => p.IsnRefDoc == _dossier.IsnDossier && p.KindDoc == 1082).ExecuteDeleteAsync(cancellationToken); //индексы в папках
            // The number is returned only when the CustomArgumentUseDeletedNumbers argument is
            // present and the number is non-zero.
            if (Context.ContainsKey<CustomArgumentUseDeletedNumbers>()) {
                if (_dossier.OrderNum != null && _dossier.OrderNum != 0)
                    await DataContextHelper.ReturnDosNumAsync(_dossier.DueOwner, _dossier.DossierDate.Year, _dossier.OrderNum.Value, "R", cancellationToken); //помечаем номер как удаленный
            }
        }
        if (Context.TryGetValue(out CustomArgumentDossierJoin join)) {
            // Collects the free number of each joined dossier. For example, joining "A-1" and
            // "B-2" yields " A-1 B-2", which is appended to the time in the protocol text.
            string protComment = string.Empty;
            IDossier mainDos = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDossier>(join.isnDossier, cancellationToken);
            // The main dossier's rubrics, ACLs and docs are loaded without the cache and copied
            // into lists. Rows added while processing one joined dossier are then seen when the
            // next one is processed, so the same doc, rubric or department is not added twice.
            List<IDosRubric> mainDosRubrics = (await DataContextHelper.GetCollectionAsync<IDossier, IDosRubric>(mainDos,
                p => p.DosRubrics, cancellationToken, false, CacheUse.NoCache)).ToList();
            List<IDosAcl> mainDosAcls = (await DataContextHelper.GetCollectionAsync<IDossier, IDosAcl>(mainDos,
                p => p.DosAcls, cancellationToken, false, CacheUse.NoCache)).ToList();
            List<IDosDoc> mainDosDocs = (await DataContextHelper.GetCollectionAsync<IDossier, IDosDoc>(mainDos,
                p => p.DosDocs, cancellationToken, false, CacheUse.NoCache)).ToList();
            foreach (long isnDos in join.isnDossiersForJoin) {
                IDossier dos = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDossier>(isnDos, cancellationToken);
                protComment += " " + dos.FreeNum;
                // Each doc link of the joined dossier is deleted. A copy with MainFlag 0 is added
                // to the main dossier only if that doc is not already linked there.
                foreach (IDosDoc dosDoc in await DataContextHelper.GetCollectionAsync<IDossier, IDosDoc>(dos,
                    p => p.DosDocs, cancellationToken)) {
                    DataContext.SetDeletedState(dosDoc);
                    if (!mainDosDocs.Any(p => p.IsnDoc == dosDoc.IsnDoc)) {
                        IDosDoc newDosDoc = DataContext.CreateDosDoc();
                        DataContext.SetAddedState(newDosDoc);
                        newDosDoc.IsnDossier = mainDos.IsnDossier;
                        newDosDoc.MainFlag = 0;
                        newDosDoc.IsnDoc = dosDoc.IsnDoc;
                        newDosDoc.KindDoc = dosDoc.KindDoc;
                        newDosDoc.Note = dosDoc.Note;
                        mainDosDocs.Add(newDosDoc);
                    }
                }
                // Each project link is deleted from the joined dossier and re-created under the
                // main one.
                foreach (IDosPrj dosPrj in await DataContextHelper.GetCollectionAsync<IDossier, IDosPrj>(dos, p => p.DosPrjs,
                    cancellationToken)) {
                    DataContext.SetDeletedState(dosPrj);
                    IDosPrj newDosPrj = DataContext.CreateDosPrj();
                    DataContext.SetAddedState(newDosPrj);
                    newDosPrj.IsnDossier = mainDos.IsnDossier;
                    newDosPrj.IsnPrj = dosPrj.IsnPrj;
                }
                foreach (IDosRubric dosRubric in await DataContextHelper.GetCollectionAsync<IDossier, IDosRubric>(dos,
                    p => p.DosRubrics, cancellationToken)) {
                    DataContext.SetDeletedState(dosRubric);
                    if (!mainDosRubrics.Any(p => p.DueRubric == dosRubric.DueRubric)) {
                        IDosRubric newDosRubric = DataContext.CreateDosRubric();
                        DataContext.SetAddedState(newDosRubric);
                        newDosRubric.IsnDossier = mainDos.IsnDossier;
                        newDosRubric.DueRubric = dosRubric.DueRubric;
                        mainDosRubrics.Add(newDosRubric);
                    }
                }
                // Journal rows of the joined dossier are deleted and not copied.
                foreach (IDosJournal dosJournal in await DataContextHelper.GetCollectionAsync<IDossier, IDosJournal>(dos,
                    p => p.DosJournals, cancellationToken)) {
                    DataContext.SetDeletedState(dosJournal);
                }
                IEnumerable<IDosAcl> dosAcls = await DataContextHelper.GetCollectionAsync<IDossier, IDosAcl>(dos,
                    p => p.DosAcls, cancellationToken);
                foreach (IDosAcl dosAcl in dosAcls) {
                    // ACLs are matched by department. The owner row of the main dossier keeps its
                    // rights and flags as they are.
                    IDosAcl? mainDosAcl = mainDosAcls.FirstOrDefault(p => p.DueDep == dosAcl.DueDep);
                    IEnumerable<IDosFolderItem> mainDosFolderItems = await DataContextHelper.GetCollectionAsync<IDosAcl, IDosFolderItem>(mainDosAcl,
                        p => p.DosFolderItems, cancellationToken, false, CacheUse.NoCache);
                    if (mainDosAcl != null) {
                        if (mainDosAcl.OwnerFlag != 1) {
                            DataContext.EnsureTracked(mainDosAcl);
                            string rights = string.Empty;
                            // Rights become the union of both rows, always in the order L, U, A;
                            // for example, main "U" and joined "LA" give "LUA". FolderFlag is only
                            // ever raised from 0 to 1, never lowered.
                            if (mainDosAcl.Rights.Contains("L") || dosAcl.Rights.Contains("L")) {
                                rights += "L";
                            }
                            if (mainDosAcl.Rights.Contains("U") || dosAcl.Rights.Contains("U")) {
                                rights += "U";
                            }
                            if (mainDosAcl.Rights.Contains("A") || dosAcl.Rights.Contains("A")) {
                                rights += "A";
                            }
                            mainDosAcl.Rights = rights;
                            if (mainDosAcl.FolderFlag == 0 && dosAcl.FolderFlag == 1) {
                                mainDosAcl.FolderFlag = 1;
                            }
                        }
                        // Folder items for a folder the main ACL already has are deleted. All
                        // others are moved by re-pointing them to the main ACL.
                        foreach (IDosFolderItem dosFolderItem in await DataContextHelper.GetCollectionAsync<IDosAcl, IDosFolderItem>(dosAcl,
                            p => p.DosFolderItems, cancellationToken)) {
                            if (mainDosFolderItems.Any(p => p.IsnFolder == dosFolderItem.IsnFolder)) {
                                DataContext.SetDeletedState(dosFolderItem);
                            } else {
                                DataContext.EnsureTracked(dosFolderItem);
                                // An entry added for an earlier joined file has no number yet: the
                                // item is pointed at the entry itself.
                                if (mainDosAcl.IsnDosAcl == null)
                                    DataContext.Entry(dosFolderItem).Reference(nameof(IDosFolderItem.DosAcl)).CurrentValue = mainDosAcl;
                                else
                                    dosFolderItem.IsnDosAcl = mainDosAcl.IsnDosAcl;
                            }
                        }
                    } else {
                        // A department with no row on the main dossier gets a new non-owner row
                        // copying rights and folder flag. It is added to mainDosAcls, so later
                        // joined dossiers merge into it.
                        IDosAcl newDosAcl = DataContext.CreateDosAcl();
                        DataContext.SetAddedState(newDosAcl);
                        newDosAcl.DueDep = dosAcl.DueDep;
                        newDosAcl.FolderFlag = dosAcl.FolderFlag;
                        newDosAcl.IsnDossier = mainDos.IsnDossier;
                        newDosAcl.OwnerFlag = 0;
                        newDosAcl.Rights = dosAcl.Rights;
                        mainDosAcls.Add(newDosAcl);
                    }
                    DataContext.SetDeletedState(dosAcl);
                }
                // Deleted last, after all its child rows have been deleted or moved.
                DataContext.SetDeletedState(dos);
            }
            // One save stores the whole join. CustomArgumentDossierJoinInner is added to the
            // arguments of that save only.
            await SaveChangesAsync(context => {
                context.AddArgument(new CustomArgumentDossierJoinInner());
            }, cancellationToken);
            // DateTime.Now gives local time in the general "G" format, followed by the collected
            // free numbers.
            var protText = $"{DateTime.Now:G}{protComment}";
            ProtWrite.Write(mainDos, "DOS", "U", "U", "JOI", mainDos.IsnDossier, null, protText);
        }
    }
}

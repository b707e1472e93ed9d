/*
 * Builds lists of department codes from the document group's default-value rules for forwarding
 * and journaling, picks the registering card and cabinet, and writes forwards and a nomenclature
 * journal record back to the document. The rule methods fill the shared _depToFwd and
 * _depToJournal lists from configured department lists, signers, executors, DocWho rows and
 * existing forwards, skipping any entity the change tracker marks Deleted.
 * ApplyForwardingRuleRevereseAsync later reads _depToFwd and adds a forward for each distinct code
 * that is not yet stored. GetNumcreationParamsAsync supplies the values used when creating a
 * document number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Licensing;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public partial class DocRcMutationLogic : BaseDocRcMutationLogic
{
    /// <summary>
    /// The configured department list, signers and executors are added only when registerMode is
    /// true. The DocWho step runs in both modes for every KindDoc except 3. Codes are appended and
    /// never removed here, so the list can hold duplicates.
    /// </summary>
    private async Task ApplyForwardingRuleAsync(bool registerMode, CancellationToken cancellationToken = default)
    {
        var docRules = Docgroup.DocDefaultValues;

        if (registerMode)
        {
            if (docRules.ForwardIsnListDepW() is not null)
            {
                _depToFwd.AddRange(
                    (await DataContextHelper.GetDepartmentListItemsAsync(
                        docRules.ForwardIsnListDepW()!.Value, cancellationToken: cancellationToken)).Select(p => p.Due));
            }

            if (docRules.ForwardSignW())
            {
                // Only signers whose DuePerson starts with "0." are kept. Rows pending deletion in
                // the context are dropped, so a signer removed in the current edit is not
                // forwarded.
                var docSigns = (await DataContextHelper.GetCollectionAsync(DocRc, p => p.DocSigns, cancellationToken))
                    .Where(p => p.DuePerson.StartsWith("0."))
                    .Where(p => DataContext.Entry(p).State != EntityState.Deleted);

                _depToFwd.AddRange(docSigns.Select(p => p.DuePerson));
            }

            if (docRules.ForwardExecW())
            {
                var docExecuteResolutions = (await DataContextHelper.GetCollectionAsync(DocRc, p => p.DocExes, cancellationToken))
                    .Where(p => DataContext.Entry(p).State != EntityState.Deleted);

                _depToFwd.AddRange(docExecuteResolutions.Select(p => p.DuePerson));
            }
        }

        // KindDoc 3 skips the DocWho rule entirely.
        switch (DocRc.KindDoc)
        {
            case 3:
                break;
            default:
                if (docRules.ForwardWhoW())
                {
                    var docWho = await DataContextHelper.GetCollectionAsync(DocRc, p => p.DocWho, cancellationToken);
                    var docWhoList = docWho.Where(p => DataContext.Entry(p).State != EntityState.Deleted);

                    //Учреждения - копии по умолчанию
                    if (!docWhoList.Any())
                    {
                        // With no live DocWho rows, the empty-list default departments are used
                        // instead. The break leaves the switch before the redirection lists are
                        // loaded.
                        if (docRules.ForwardWhoEmptyW() is not null)
                        {
                            _depToFwd.AddRange(
                                (await DataContextHelper.GetDepartmentListItemsAsync(
                                    docRules.ForwardWhoEmptyW()!.Value, cancellationToken: cancellationToken)).Select(p => p.Due));
                        }
                        break;
                    }

                    var depsForRedirect = new List<string>();

                    if (docRules.ForwardWhoRedirectionW() is not null)
                    {
                        depsForRedirect.AddRange((await DataContextHelper.GetDepartmentListItemsAsync(docRules.ForwardWhoRedirectionW()!.Value, cancellationToken: cancellationToken)).Select(p => p.Due));
                    }

                    var depsForSend = new List<string>();

                    if (docRules.ForwardWhereRedirectionW() is not null)
                    {
                        depsForSend.AddRange((await DataContextHelper.GetDepartmentListItemsAsync(docRules.ForwardWhereRedirectionW()!.Value, cancellationToken: cancellationToken)).Select(p => p.Due));
                    }

                    foreach (var who in docWhoList)
                    {
                        // Matching is by prefix. For example, with "0.1." in depsForRedirect, a
                        // DuePerson of "0.1.5." is replaced by every code in depsForSend, while
                        // "0.2." is added as itself. If depsForSend is empty, a matched row adds
                        // nothing.
                        if (depsForRedirect.Exists(f => who.DuePerson.StartsWith(f)))
                        {
                            _depToFwd.AddRange(depsForSend);
                        }
                        else
                        {
                            _depToFwd.Add(who.DuePerson);
                        }
                    }
                }
                break;
        }
    }

    private async Task ApplyJournalRuleAsync(CancellationToken cancellationToken = default)
    {
        var docRules = Docgroup.DocDefaultValues;

        // Journaling continues only when the document's Specimen and the rule's Specimen are both
        // empty or both non-empty. On a mismatch nothing is added, not even the fixed journal
        // list.
        if (string.IsNullOrEmpty(DocRc.Specimen) != string.IsNullOrEmpty(docRules.Specimen()))
        {
            return;
        }

        // This configured list is added for every KindDoc, before the DocWho step.
        var journalIsnListW = docRules.JournalIsnListW();

        if (journalIsnListW is not null)
        {
            _depToJournal.AddRange(
                (await DataContextHelper.GetDepartmentListItemsAsync(
                    journalIsnListW.Value, cancellationToken: cancellationToken)).Select(p => p.Due));
        }

        switch (DocRc.KindDoc)
        {
            case 3:
                break;
            default:
                if (docRules.JournalFromWhoW())
                {
                    var docWho = await DataContextHelper.GetCollectionAsync(DocRc, p => p.DocWho, cancellationToken);
                    var docWhoList = docWho.Where(p => DataContext.Entry(p).State != EntityState.Deleted);

                    //Учреждения - копии по умолчанию
                    if (!docWhoList.Any())
                    {
                        if (docRules.JournalWhoEmptyW() is not null)
                        {
                            _depToJournal.AddRange(
                                (await DataContextHelper.GetDepartmentListItemsAsync(
                                    docRules.JournalWhoEmptyW()!.Value, cancellationToken: cancellationToken)).Select(p => p.Due));
                        }
                        break;
                    }

                    var depsForRedirect = new List<string>();
                    var forRegDeps = new List<string>();

                    if (docRules.JournalWhereRedirectionW() is not null)
                    {
                        forRegDeps.AddRange((await DataContextHelper.GetDepartmentListItemsAsync(docRules.JournalWhereRedirectionW()!.Value, cancellationToken: cancellationToken)).Select(p => p.Due));
                    }

                    // A DocWho entry that matches the redirection prefixes is replaced by the
                    // departments of the where-redirection list.

                    if (docRules.JournalWhoRedirectionW() is not null)
                    {
                        depsForRedirect.AddRange((await DataContextHelper.GetDepartmentListItemsAsync(docRules.JournalWhoRedirectionW()!.Value, cancellationToken: cancellationToken)).Select(p => p.Due));
                    }

                    // Matching works the same way as the forwarding rule: a prefix match adds all
                    // of forRegDeps, and anything else adds its own DuePerson.
                    foreach (var who in docWhoList)
                    {
                        if (depsForRedirect.Exists(p => who.DuePerson.StartsWith(p)))
                        {
                            _depToJournal.AddRange(forRegDeps);
                        }
                        else
                        {
                            _depToJournal.Add(who.DuePerson);
                        }
                    }
                }
                break;
        }

        // Forward addressees are added last and independently of KindDoc, with deleted forwards
        // excluded.
        if (docRules.JournalFromForwardW())
        {
            var forwards = (await DataContextHelper.GetCollectionAsync(DocRc, p => p.Forwards, cancellationToken))
                .Where(p => DataContext.Entry(p).State != EntityState.Deleted);
            _depToJournal.AddRange(forwards.Select(p => p.DueAdresat));
        }
    }

    /// <summary>
    /// The card is chosen in order. First comes the parent department of the first live forward's
    /// addressee, when that rule is on and a forward exists. Next comes a fixed card from the
    /// rules, when the "current" flag is off and a value is set. Otherwise the current card is
    /// used. The cabinet comes from the view when its rule is on or there are no forwards, and
    /// otherwise from the first forward's addressee.
    /// </summary>
    private async Task ApplyRegCardCabRuleAsync(CancellationToken cancellationToken = default)
    {
        var docRules = Docgroup.DocDefaultValues;
        var allForwards = await DataContextHelper.GetCollectionAsync(DocRc, p => p.Forwards, cancellationToken);

        var forwards = allForwards
            .Where(p => DataContext.Entry(p).State != EntityState.Deleted);

        if (docRules.IsnCardRegForwardW() && forwards.Any())
        {
            var adr = await DataContextHelper.GetDepartmentAsync(forwards.First().DueAdresat!, cancellationToken);
            // The card node comes from the parent department, found through DepartmentDue, not
            // from the addressee itself.
            var parent = await DataContextHelper.GetDepartmentAsync(adr.Dep.DepartmentDue!, cancellationToken);
            DocRc.IsnCardReg = parent.Dep.IsnNode!.Value;
        }
        else if (!docRules.IsnCardRegCurrW() && docRules.IsnCardRegW() is not null)
        {
            DocRc.IsnCardReg = docRules.IsnCardRegW()!.Value;
        }
        else
        {
            DocRc.IsnCardReg = CurrentCard.IsnNode!.Value;
        }

        if (docRules.IsnCabinetRegCurrW() || !forwards.Any())
        {
            DocRc.IsnCabinetReg = DeloContext.ViewContext.CurrentCabIsn;
        }
        else
        {
            var adr = await DataContextHelper.GetDepartmentAsync(forwards.First().DueAdresat!, cancellationToken);
            // An addressee department with no cabinet gives 0.
            DocRc.IsnCabinetReg = adr.Dep.IsnCabinet ?? 0;
        }
    }

    /// <summary>
    /// Returns early when no nomenclature is configured, when no parameter is set, when the
    /// parameter requires a specimen the document lacks, or when the nomenclature is closed.
    /// Otherwise it saves only if AppendJournalAsync returns a record.
    /// </summary>
    private async Task ApplyNomenklRuleReverseAsync(CancellationToken cancellationToken = default)
    {
        var docRules = Docgroup.DocDefaultValues;

        if (docRules.JournalIsnNomencW() is null)
        {
            return;
        }

        var parm = docRules.JournalNomencParmW();

        if (parm is null)
        {
            return;
        }

        if (string.IsNullOrEmpty(DocRc.Specimen) && parm.Value == MarkKind.Specimen)
        {
            return;
        }

        var nom = (await DataContextHelper.GetEntityByPrimaryKeyAsync<INomenklCl>(docRules.JournalIsnNomencW()!.Value, cancellationToken))!;

        if (nom.Closed != 0)
        {
            return;
        }

        // An IsnNomenc already on the document is kept. The configured one is set only when it is
        // null.
        DocRc.IsnNomenc ??= nom.IsnLclassif;

        // Reload is requested so the duplicate check runs against current journal rows, not a
        // cached collection.
        var journals = (await DataContextHelper.GetCollectionAsync(DocRc, p => p.Journals, cancellationToken, false, CacheUse.Reload))!;

        // An existing Added record for the same nomenclature makes the method a no-op, so repeated
        // calls do not add a second entry.
        if (journals.Any(p => p.IsnNomenc == nom.IsnLclassif && p.RecType == JournalRecType.Added))
        {
            return;
        }

        var cardWhoDocRcRegisterAR = await DataContextHelper.CreateDocRcInstanceEnumeratorAsync(DocRc, parm.Value, cancellationToken);

        if (await DocRcHelperService.AppendJournalAsync(JournalRecType.Added, nom, cardWhoDocRcRegisterAR, null, true, cancellationToken) is not null)
        {
            // The save carries CustomArgumentPrjDocSkipLogic.
            await SaveChangesAsync(context => context.AddArgument(new CustomArgumentPrjDocSkipLogic()), cancellationToken);
        }
    }

    /// <summary>
    /// Only distinct codes without a stored forward are appended. For example, _depToFwd ["0.1.",
    /// "0.2.", "0.1."] with a stored forward for "0.2." appends "0.1." once and then saves once.
    /// </summary>
    private async Task ApplyForwardingRuleRevereseAsync(CancellationToken cancellationToken = default)
    {
        if (_depToFwd.Count <= 0)
        {
            return;
        }

        var needSave = false;

        // This query reads rows from the database without tracking, so forwards added in the
        // context but not yet saved are not counted as existing.
        var forwards = await DataContext.Forwards.Where(p => p.IsnDoc == DocRc.IsnDoc).AsNoTracking().ToListAsync(cancellationToken);

        foreach (var due in _depToFwd.Distinct())
        {
            if (forwards.Any(p => p.DueAdresat == due))
            {
                continue;
            }

            needSave = true;

            await DocRcHelperService.AppendForwardAsync(due, cancellationToken);
        }

        // Nothing is saved when every code already had a forward.
        if (needSave)
        {
            await SaveChangesAsync(context => context.AddArgument(new CustomArgumentPrjDocSkipLogic()), cancellationToken);
        }
    }

    /// <summary>
    /// isnCabInControl stays -1 unless the group's template uses organization numbering. In that
    /// case it holds the node of the organization department linked to the current card. The other
    /// two values come from the group returned by GetDocgroupClWithDocnumberFlagAsync.
    /// </summary>
    private async Task<(long IsnNode, string DocGroupKod, long IsnCabInControl)> GetNumcreationParamsAsync(CancellationToken cancellationToken = default)
    {
        var dg = await DataContextHelper.GetDocgroupClWithDocnumberFlagAsync(Docgroup.DocgroupCl, cancellationToken);
        var isnCabInControl = -1L;

        if (NumcreationBase.UseOrgNum(Docgroup.DocgroupCl.Shablon))
        {
            var orgDep = await DataContextHelper.GetLinkedOrganizDepForCurrentCardAsync(cancellationToken);
            isnCabInControl = orgDep.IsnNode!.Value;
        }

        return (dg.IsnNode!.Value, dg.Due!, isnCabInControl);
    }
}

/*
 * Runs the post-save stage of mutation logic for a document registration card, driven by the state
 * of its single IDocRc entry. New cards first get default rules and a queue-number save. Every
 * card then gets ArRc-value, forwarding and journal rules, and nomenclature and card rules when
 * new or in registration save mode. Deleted cards write deletion protocols, hand back their order
 * number, settle linked projects and stop there. Other cards save in stages: the card, number
 * cleanup, exec folder, source project, plan date, remembered people and buffer message, each
 * seeing what earlier saves wrote.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using static Briraria.Delo.Platform.Storage.Extensions.DocDefaultValuesExtensions;
using static Briraria.Delo.Platform.Storage.Extensions.DataContextHelperServiceExtensions;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
/// Класс логики модификации для <see cref="IDocRc"/>
/// </summary>
public partial class DocRcMutationLogic : BaseDocRcMutationLogic
{
    /// <inheritdoc/>
    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        // Single throws unless exactly one tracked entry holds an IDocRc; the State of this entry
        // picks every branch below.
        var entryDoc = Entries.Single(x => x.Entity is IDocRc);

        if (entryDoc.State == EntityState.Added)
        {
            // A flag of 1 applies only the table part of the default rules; any other value
            // applies the journal and nomenclature defaults instead.
            if (Docgroup.DocgroupCl.InitiativeResolution == 1)
            {
                await DocRcHelperService.ApplyDefaultRulesAsync(ApplyDefaultRulesPart.Tables, cancellationToken);
            }
            else
            {
                await DocRcHelperService.ApplyDefaultJournalRulesAsync(cancellationToken);

                await DocRcHelperService.ApplyDefaultNomenklRulesAsync(cancellationToken);
            }

            // Saves with queue-number mode set on the context, so new cards are numbered before
            // the rules below run.
            await SaveChangesAsync(context => context.SetQueueNumsWithSaveContextMode(), cancellationToken);
        }

        await ChangeArRcValueForDocgroupAsync(cancellationToken);

        await ApplyForwardingRuleRevereseAsync(cancellationToken);

        await ApplyJournalRuleRevereseAsync(cancellationToken);

        // && binds tighter than ||, so this runs for a new card, or in registration save mode for
        // any card not being deleted.
        if (entryDoc.State == EntityState.Added ||
            Context.IsRcSaveModeRegistr() && entryDoc.State != EntityState.Deleted)
        {
            await ApplyNomenklRuleReverseAsync(cancellationToken);
            await ApplyCardRuleReverseAsync(cancellationToken);
        }

        // Only for plain updates (neither added nor deleted), outside registration save mode, and
        // only when a spec-mode argument was passed; mode names match case-insensitively.
        if (!entryDoc.State.IsAddOrDelete() && !Context.IsRcSaveModeRegistr() &&
            Context.TryGetValue<CustomArgumentRcSpecMode>(out var rcSpecMode))
        {
            if (rcSpecMode.modes.Contains("FORWARD_FILL_ON_UPDATE", StringComparer.OrdinalIgnoreCase))
            {
                await ApplyForwardingRuleRevereseAsync(cancellationToken);
            }

            if (rcSpecMode.modes.Contains("HOLD_CARD_ON_UPDATE", StringComparer.OrdinalIgnoreCase) &&
                Docgroup.DocDefaultValues.CardWhoW())
            {
                // Access cards are reloaded past the cache so each hold below sees the current
                // list.
                var refAccessCards = (await DataContextHelper.GetCollectionAsync(
                    DocRc, p => p.RefAccessCards, cancellationToken, false, CacheUse.Reload))
                    .ToList();

                // Loads every person linked to the document, untracked and with Person included,
                // so each can have a card held.
                var docWhos = await DataContext.DocWhos
                    .Where(p => p.IsnDoc == DocRc.IsnDoc)
                    .Include(p => p.Person)
                    .AsNoTracking()
                    .ToListAsync(cancellationToken);

                foreach (var docWho in docWhos)
                {
                    await HoldCardForPersonAsync(docWho.Person, refAccessCards, cancellationToken);
                }
            }
        }

        if (entryDoc.State != EntityState.Deleted && Context.ContainsKey<CustomArgumentAppendJournalByForward>())
        {
            await AppendJournalByForwardReverseAsync(cancellationToken);
        }

        // This branch ends in a return, so nothing after it runs for a deleted card.
        if (entryDoc.State == EntityState.Deleted)
        {
            // записываем информацию о журнальных протоколах которые мы сейчас будем удалять
            await WriteDelProtAsync(cancellationToken);

            // An order number of null or 0 means there is nothing to give back.
            if (Context.ContainsKey<CustomArgumentUseDeletedNumbers>() &&
                DocRc.OrderNum != null && DocRc.OrderNum != 0)
            {
                // -1 is the numbering base when organization numbering does not apply or no linked
                // organization is found; the number cleanup for new cards uses the same default.
                var isnNumBase = -1L;

                if (DocRc.IsnCardReg != null && NumcreationBase.UseOrgNum(Docgroup.DocgroupCl.Shablon))
                {
                    var cardReg =
                        await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(DocRc.IsnCardReg, cancellationToken);
                    var organizDep = await DataContextHelper
                        .GetLinkedOrganizDepForDepAsync(cardReg.Dep.Due, cancellationToken);

                    if (organizDep != null)
                    {
                        isnNumBase = (long)organizDep.IsnNode;
                    }
                }

                // Hands back the number for the card's document group and year, e.g. order 15 of a
                // card dated in 2023 goes back for year 2023.
                await DataContextHelper.ReturnNumAsync(DocRc.DueDocgroup, DocRc.DocDate.Year,
                    (long)DocRc.OrderNum, "R", "", isnNumBase, cancellationToken);
            }

            if (_prjInDeletion.NullableAny())
            {
                var returnComment = string.Empty;
                // nonResolution is true only when a delete reason was passed; the reason is added
                // to the return text only if RETURN_PRJ_STAGE mode is also set.
                var nonResolution = Context.TryGetValue<CustomArgumentDocDeleteReason>(out var docDeleteReason);

                if (nonResolution && Context.TryGetValue<CustomArgumentRcDeleteSpecMode>(out var mode) &&
                    mode.modes.Contains("RETURN_PRJ_STAGE"))
                {
                    // With the reason "duplicate" this gives ". <DELETION_REASON>: duplicate",
                    // appended to the standard return reason below.
                    returnComment = $". {MutationLogicErrors.DELETION_REASON}: {docDeleteReason.Reason}";
                }

                foreach (var prj in _prjInDeletion)
                {
                    // _deletePrjInDeletion chooses between deleting each project outright and
                    // returning it to execution with a return record.
                    if (_deletePrjInDeletion)
                    {
                        DataContext.SetDeletedState(prj);
                    }
                    else
                    {
                        await DataContext.ReturnPrjExecAsync(prj, cancellationToken);
                        // The ! and .Value throw if the project has no IsnPrj.
                        await DataContextHelper.PrjSaveAsync(prj.IsnPrj!.Value, cancellationToken);
                        var projRet = DataContext.CreatePrjReturn();

                        {
                            projRet.PrjRc = prj;
                            projRet.IsnPrj = prj.IsnPrj;
                            projRet.Reason = MutationLogicErrors.PRJ_RETURN_DOC_REASON + returnComment;
                        }

                        DataContext.SetAddedState(projRet);
                    }
                }

                // One save with project-deleting mode covers every project changed in the loop.
                await SaveChangesAsync(context => context.SetPrjsDeletingMode(), cancellationToken);
            }

            return;
        }
        else if (_needToCreateArRcValue)
        {
            // Runs only for cards not being deleted, then saves with the ArCab mode set.
            await DataContextHelper.DocRcHelper(DocRc).EnsureArRcValueCreatedWithBaseLogicAsync(cancellationToken);

            await SaveChangesAsync(context => context.SetArCabWithSaveContextMode(), cancellationToken);
        }

        IPrjRc? prjRc = null;

        // When the card is registered from a project, the project's notification subscriptions
        // (object kind 7) are copied onto the new document as kind 3.
        if (Context.TryGetValue<CustomArgumentRegisterDocFromPrj>(out var prjIsn))
        {
            prjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(prjIsn!.isnPrj!, cancellationToken, CacheUse.Normal);

            var notifies = await DataContext.NtfyIndSubscriptions
                .Where(p => p.IsnObject == prjIsn!.isnPrj && p.KindObj == 7L)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            if (notifies.Count > 0)
            {
                foreach (var notify in notifies)
                {
                    var notification = DataContext.CreateNtfyIndSubscription();

                    notification.IsnUser = notify.IsnUser;
                    // The form date comes from the database clock, read once per copied
                    // subscription.
                    notification.FormDate = await DbDateTime.UtcNowAsync(cancellationToken);
                    notification.IsnObject = DocRc.IsnDoc;
                    notification.KindObj = 3L;
                    notification.OperationCode = notify.OperationCode;
                    notification.TypeChannel = notify.TypeChannel;
                    notification.Email = notify.Email;
                    notification.IsActive = notify.IsActive;
                    notification.MsgText = notify.MsgText;
                    notification.MsgAddtext = notify.MsgAddtext;
                    // The copy keeps the source note and adds the registered-project message with
                    // the project's free number.
                    notification.Note = notify.Note +
                                        $" {string.Format(ProtMessages.ProjectRegistered, prjRc!.FreeNum)}";
                    notification.ExecDate = notify.ExecDate;

                    DataContext.SetAddedState(notification);
                }

                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
        }

        // Later steps rely on the card being saved here first.
        await RcSaveAsync(cancellationToken);

        if (entryDoc.State == EntityState.Added)
        {
            // A new card with an order number, when its group's copy-number flag is not 1, removes
            // the matching Numcreations rows.
            if (DocRc.OrderNum > 0 && Docgroup.DocgroupCl.CopyNumberFlag != 1)
            {
                var dg = await DataContextHelper.GetDocgroupClWithDocnumberFlagAsync(Docgroup.DocgroupCl, cancellationToken);

                var isnNumBase = -1L;

                if (NumcreationBase.UseOrgNum(Docgroup.DocgroupCl.Shablon))
                {
                    var organizDep = await DataContextHelper
                        .GetLinkedOrganizDepForCurrentCardAsync(cancellationToken);
                    isnNumBase = (long)organizDep.IsnNode;
                }

                // ExecuteDeleteAsync deletes directly in the database, so the change tracker is
                // bypassed and no SaveChanges is needed.
                await DataContext.Numcreations
                    .Where(x => x.IsnDocgroup == dg.IsnNode &&
                                x.YearNumber == DocRc.DocDate.Year &&
                                x.CurrentNumber == DocRc.OrderNum &&
                                x.IsnNumBase == isnNumBase)
                    .ExecuteDeleteAsync(cancellationToken);
            }

            // Needs a current cabinet, plus either the group's folder default or the user's
            // auto-load parameter; a missing skip argument or null Parms does not block auto-load,
            // only AUTOLOAD_TO_EXEC_CURR_CAB in Parms does.
            if (DeloContext.ViewContext.CurrentCabIsn != 0L &&
                (Docgroup.DocDefaultValues.Folder2DestW() ||
                    (User.UserParms.AutoLoad2Exec() &&
                        (!Context.TryGetValue<CustomArgumentSkipUserParms>(out var skipUserParms) ||
                         skipUserParms.Parms == null ||
                         !skipUserParms.Parms.Contains("AUTOLOAD_TO_EXEC_CURR_CAB", StringComparer.OrdinalIgnoreCase)))))
            {
                await AddToFolderAsync(CabinetFolderKind.Exec, cancellationToken);
            }
        }

        if (prjRc is not null)
        {
            // Stage 8, or a stage below 7 with DelAfterReg 1, deletes the project and returns
            // early. Stage 7 with DelAfterReg 1 fails both tests and instead moves to stage 9 in
            // the next branch.
            if (prjRc.PrjStage == 8 ||
                (prjRc.PrjStage < 7 && prjRc.DelAfterReg == 1))
            {
                DataContext.SetDeletedState(prjRc);

                await SaveChangesAsync(context => context.SetPrjsDeletingMode(), cancellationToken);

                // This return skips the registration providers, inventory relinking, plan date,
                // remembered people and buffer-message steps.
                return;
            }
            else if (prjRc.PrjStage < 9)
            {
                // The project must be tracked for the stage change to be saved.
                DataContext.EnsureTracked(prjRc);
                prjRc.PrjStage = 9;
                prjRc.IsnPrjStage = 10;

                await SaveChangesAsync(context => context.SetPrjsDeletingMode(), cancellationToken);
            }

            // Every registered IDocRcFromPrjRegistration gets the new card, the project and the
            // context, one after another.
            var providers = ServiceProvider.GetServices<IDocRcFromPrjRegistration>();

            foreach (var docRcRegistration in providers)
            {
                await docRcRegistration.ProcessAsync(DocRc, prjRc, Context);
            }

            // Only the first inventory row pointing at the project (kind 7) is moved to the new
            // document.
            var invs = await DataContext.Inventories
                .FirstOrDefaultAsync(x => x.IsnDocRc == prjRc.IsnPrj &&
                                          x.KindDoc == 7, cancellationToken);

            if (invs != null)
            {
                invs.IsnDocRc = DocRc.IsnDoc;
                invs.KindDoc = DocRc.KindDoc;

                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
        }

        if (entryDoc.State == EntityState.Added)
        {
            if (Context.TryGetValue<CustomArgumentLoggingForDeletedFiles>(out var comment))
            {
                foreach (var item in comment.comments)
                {
                    // Writes one protocol entry per deleted-file comment passed in.
                    ProtWrite.Write(DocRc, "D", "U", "D", "FIL", DocRc.IsnDoc, null, item, null, null);
                }
            }

            // The plan date comes from the organization of the first kind-1 correspondent, falling
            // back to the document group's rule when none is found or it yields no date.
            if (DocRc.KindDoc == 1) // ПИСЬМО
            {
                DateTime? planDate = null;

                var refCorresp = await DataContext.RefCorresps
                    .Where(p => p.IsnDocInp == DocRc.IsnDoc && p.CorrespKind == 1)
                    .AsNoTracking()
                    .FirstOrDefaultAsync(cancellationToken);

                if ((refCorresp is not null) && (refCorresp.DueOrganiz is not null))
                {
                    planDate = await DataContextHelper
                        .GetDateByOrganiz(refCorresp.DueOrganiz, DocRc.DocDate, cancellationToken);
                }

                if (planDate == null)
                {
                    planDate = await DataContextHelper
                        .GetDateByDocgroup(DocRc.DueDocgroup, DocRc.DocDate, cancellationToken);
                }

                // A changed plan date is stored on the saved card (as a date: the card's plan date
                // has no time) and protocolled.
                if (planDate != null && DocRc.PlanDate != planDate)
                {
                    ProtWrite.Write(DocRc, "D", "U", "U", "PLN", DocRc.IsnDoc, null, "", null, null);
                    DocRc.PlanDate = planDate.Value.Date;
                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
            }

            if (DocRc.KindDoc == 3)  // приказ
            {
                if (User.UserParms.DocExeFromPreviousRc())
                {
                    // Executors are joined with "|" in IsnDocExe order, e.g. two executors A then
                    // B are stored as "A|B" under a per-user key.
                    await SaveCustomStoragesAsync($"PreviousRc.Executors#{UserId}",
                        string.Join("|", DocRc.DocExes.OrderBy(p => p.IsnDocExe).Select(p => p.DuePerson)), 125, $"ISN#{UserId}", cancellationToken);
                }

                if (User.UserParms.DocSignFromPreviousRc())
                {
                    // Signers are stored the same way under their own per-user key, in IsnDocSign
                    // order.
                    await SaveCustomStoragesAsync($"PreviousRc.Signers#{UserId}",
                        string.Join("|", DocRc.DocSigns.OrderBy(p => p.IsnDocSign).Select(p => p.DuePerson)), 125, $"ISN#{UserId}", cancellationToken);
                }
            }
        }

        // Applies only to a new card registered from a buffer message with a nonzero id.
        if (entryDoc.State == EntityState.Added &&
            Context.TryGetValue<CustomArgumentRegisterFromBufMessage>(out var p3) &&
            p3.IsnBufMessage != 0L)
        {
            var bufMessage = await DataContextHelper
                .GetEntityByPrimaryKeyAsync<IBufMessage>(p3.IsnBufMessage, cancellationToken, CacheUse.Normal);

            DataContext.EnsureTracked(bufMessage);
            // Status 2 is saved on the buffer message once the card exists.
            bufMessage.StatusMessage = 2L;

            await SaveChangesAsync(cancellationToken: cancellationToken);

            // The argument returns the new card's IsnDoc through Context; the ! throws if the
            // saved card has none.
            p3.Id = DocRc.IsnDoc!.Value;
        }
    }

}

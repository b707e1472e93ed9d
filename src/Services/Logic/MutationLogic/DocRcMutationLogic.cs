/*
 * Validates a document registration card (DocRc) during save and keeps its related records
 * consistent. ApplyPreLogicAsync must run first. It sets DocRc, the system parameters, the helper
 * service, the current registration card and the document group, and the other methods read those
 * fields. CheckRightsAsync picks its rights checks from the entry state. The private helpers check
 * that the free number is unique and that the specimen list is valid, and they rebuild the
 * access-card holds from the group's default card rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using MDO = Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using PropertyNames = Briraria.Delo.Platform.Storage.Model.PropertyNames;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Platform.Storage.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public partial class DocRcMutationLogic : BaseDocRcMutationLogic
{
    /// <summary> Список проектов на удаление. Обязательно нужно вычислить в ApplyPreLogic. В ApplyPreLogic может быть удаленны проекты, тогда он попадет в DBEntityEntries и ошибки при сохранения не возникнет...</summary>
    private List<IPrjRc> _prjInDeletion;
    /// <summary> Удалить после успешного сохранения все проекты, которые собирались удалить при исполнении РК</summary>
    private bool _deletePrjInDeletion;
    /// <summary> Обновлено/добавлено значение кэшированных полей</summary>
    private bool _arRcValueUpdated;
    private bool _needToCreateArRcValue;
    private readonly List<string> _depToFwd = new List<string>();
    private readonly List<string> _depToJournal = new List<string>();
    private readonly List<string> _depToJournalbyForward = new List<string>();
    /// <summary>
    /// Document group of the card, loaded in ApplyPreLogicAsync from DueDocgroup; null until then,
    /// and read by CheckFreeNumIsUniqueAsync and ApplyCardRuleReverseAsync.
    /// </summary>
    protected Docgroup Docgroup;
    /// <summary>
    /// Resolved from the service provider in ApplyPreLogicAsync, not in the constructor.
    /// </summary>
    protected DocgroupCachingService DocgroupCachingService;
    /// <summary>
    /// Department of the current registration card taken from the view context; ApplyPreLogicAsync
    /// rejects it when its CardFlag is 0.
    /// </summary>
    protected IDepartment CurrentCard;
    /// <summary>
    /// Helper bound to the current DocRc; ApplyCardRuleReverseAsync uses it to append missing
    /// access cards.
    /// </summary>
    protected DocRcHelperService DocRcHelperService;

    /// <summary>
    /// Only passes its arguments to the base class, so every field above stays unset until
    /// ApplyPreLogicAsync runs.
    /// </summary>
    public DocRcMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
    {
    }

    /// <summary>
    /// Runs only when the group's TestUniqFlag is 1. It looks in the database for another card with
    /// the same FreeNum, DocYear and DueDocgroup; cards with the same IsnDoc are left out, so
    /// saving a card again without changes never conflicts with itself. For example, when two cards
    /// in one group and year both carry free number 5, the second save throws.
    /// </summary>
    private async Task CheckFreeNumIsUniqueAsync(CancellationToken cancellationToken = default)
    {
        if (Docgroup.DocgroupCl.TestUniqFlag == 1)
        {
            var exist = await DataContext.DocRcs
                .Where(p => p.FreeNum == DocRc.FreeNum && p.IsnDoc != DocRc.IsnDoc && p.DocYear == DocRc.DocYear && p.DueDocgroup == DocRc.DueDocgroup)
                .AnyAsync(cancellationToken);

            if (exist)
            {
                // The error text gets the free number and the document date formatted as
                // dd.MM.yyyy.
                throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_ALREADY_REGISTER", DocRc.FreeNum, DocRc.DocDate.ToString("dd.MM.yyyy"));
            }
        }
    }

    /// <summary>
    /// Fails when the card lists no instances. It then checks the format of the Specimen string and
    /// reports any journal entries and unsent RefSends that refer to copies the instance enumerator
    /// does not know.
    /// </summary>
    private async Task ValidateSpecimenAsync(CancellationToken cancellationToken = default)
    {
        var enumerator = DataContextHelper.CreateDocRcInstanceEnumerator(DocRc);
        if (!(enumerator.DocRcInstanceList.Any()))
        {
            throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_SPECIMEN_INVALID");
        }

        string docSpecimen = DocRc.Specimen;
        if (!string.IsNullOrEmpty(docSpecimen))
        {
            // The string must not begin with a comma, and every comma must come right after a
            // digit: "1,2" and "1,2," pass, while ",1", "1,,2" and "a,1" fail.
            if (docSpecimen[0] == ',') throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_SPECIMEN_INVALID");
            for (int j = 1; j < docSpecimen.Length; j++)
            {
                if (docSpecimen[j] == ',' && !(Char.IsDigit(docSpecimen[j - 1])))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_SPECIMEN_INVALID");
                }
            }
        }

        string journalMessage = "";
        // Journal entries already marked Deleted in this context are skipped. Only entries with a
        // positive OriginalNum that matches no original instance are added to the message.
        foreach (var json in (await DataContextHelper.GetCollectionAsync(DocRc, p => p.Journals, cancellationToken))
                 .Where(j => DataContext.Entry(j).State != EntityState.Deleted && j.OriginalNum > 0 && !enumerator.DocRcInstanceList.Exists(d => d.IsOriginal && d.OriginalNum == j.OriginalNum) && !journalMessage.Contains(j.OriginalNum + ",")))
        {
            journalMessage += json.OriginalNum + ",";
        }

        if (journalMessage != "")
        {
            throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_SPECIMEN_LIST_INVALID", MDO.Properties.Resources.Journal_name, journalMessage.TrimEnd(','));
        }

        string refSendMessage = "";
        // Considers only RefSends that are not deleted, have no SendDate yet, and whose Consists
        // the enumerator cannot mark.
        foreach (var rs in (await DataContextHelper.GetCollectionAsync(DocRc, p => p.RefSends, cancellationToken))
                 .Where(r => DataContext.Entry(r).State != EntityState.Deleted &&
                             !r.SendDate.HasValue &&
                             !enumerator.CanMark(r.Consists)))
        {
            if (rs.FlagOriginal == 1)
            {
                refSendMessage += rs.Consists + ",";
            }
            else if (rs.FlagOriginal == 0 && DocRcInstanceEnumerator.TryParseOrigNum((rs.Consists + "////").Split('/')[0], out long origNum, false))
            {
                refSendMessage += origNum + ",";
            }
        }

        if (refSendMessage != "")
        {
            // The message lists the numbers with the trailing comma removed, for example "3,7".
            throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_SPECIMEN_LIST_INVALID", MDO.Properties.Resources.RefSend_name, refSendMessage.TrimEnd(','));
        }
    }

    /// <summary>
    /// Records the entry as a MutationEntry with its original and current values before any lookup.
    /// Each required value is checked before it is used for a lookup: CurrentCardDue before the
    /// department fetch, and DueDocgroup before the group fetch.
    /// </summary>
    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        DocRc = (IDocRc)entityEntry.Entity;
        InitDocRcRefs();
        Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues));

        SysParms = await DataContextHelper.GetSysParmsAsync(cancellationToken);

        DocRcHelperService = DataContextHelper.DocRcHelper(DocRc);
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocRc, string>(DeloContext.ViewContext.CurrentCardDue, "IsnCardReg");
        CurrentCard = (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(DeloContext.ViewContext.CurrentCardDue, cancellationToken)).Dep;
        // A department with CardFlag 0 is rejected with an InvalidOperationException, not with a
        // localized business error.
        if (CurrentCard.CardFlag == 0)
        {
            throw new InvalidOperationException(string.Format(SystemErrors.DEPARTMENT_NOT_FLAG, MDO.Properties.Resources.DocRc_IsnCardReg_name, MDO.Properties.Resources.DocRc_name));
        }

        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocRc, string>(DocRc.DueDocgroup, "DueDocgroup");
        DocgroupCachingService = ServiceProvider.GetRequiredService<DocgroupCachingService>();
        Docgroup = await DocgroupCachingService.GetDocgroupAsync(DocRc.DueDocgroup, cancellationToken);
    }

    /// <summary>
    /// Every entry that is not Added needs the read right on the stored card first. After that,
    /// Deleted, Added and all other states each get their own checks.
    /// </summary>
    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (entityEntry.State != EntityState.Added &&
            !(await OriginalDocRcSecurityService.CanReadAsync(cancellationToken)))
        {
            throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_NO_READ_RIGHT");
        }

        if (entityEntry.State == EntityState.Deleted)
        {
            // In registration save mode a deletion is allowed by the edit-register right instead
            // of the delete right. Both failures report the DelRc right.
            if (Context.IsRcSaveModeRegistr())
            {
                if (!(await OriginalDocRcSecurityService.CanEditRegisterAsync(cancellationToken)))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.DelRc);
                }
            }
            else if (!(await OriginalDocRcSecurityService.CanDeleteAsync(cancellationToken)))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.DelRc);
            }
        }
        else if (entityEntry.State == EntityState.Added)
        {
            if (!(DocRcSecurityService.CanRegister()))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.RegDoc);
            }

            CustomArgumentRegisterDocFromPrj prj;
            // When the card is being registered from a project with a nonzero isnPrj, the rights
            // on that project are checked as well. A source buffer message is only checked for
            // existence.
            if (Context.TryGetValue(out prj) && prj.isnPrj != 0)
            {
                var prjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(prj.isnPrj, cancellationToken);
                await CheckRegisterDocFromPrjRightsAsync(prjRc, cancellationToken);
            }

            CustomArgumentRegisterFromBufMessage bufMessage;
            if (Context.TryGetValue(out bufMessage) && bufMessage.IsnBufMessage != 0)
            {
                var prjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IBufMessage>(bufMessage.IsnBufMessage, cancellationToken);
                if (prjRc == null)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("REGISTER_FROM_BUFMESSAGE_NOT_EXISTS", MutationLogicErrors.DOC_DP);
                }
            }
        }
        else
        {
            // This branch covers every state other than Added and Deleted. The edit check applies
            // only to Modified, but the checks on FreeNum, ControlState and access mode that
            // follow run for any state that reaches here.
            if (entityEntry.State == EntityState.Modified)
            {
                if (Context.IsRcSaveModeRegistr())
                {
                    if (!(await OriginalDocRcSecurityService.CanEditRegisterAsync(cancellationToken)))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_NO_EDIT_REGISTER_RIGHT");
                    }
                }
                else
                {
                    bool checkRight = true;
                    // The edit right is not required when only Consists, Cito, Note, Nothardcopy
                    // or IsnDelivery changed, the card is readable, and the acord or repeat mode
                    // allows reading. For example, changing only Note under such a mode passes,
                    // while changing FreeNum still needs EditRc.
                    if (!entityEntry.AnyFieldsChangedExceptOf(
                        PropertyNames.DocRc.Consists,
                        PropertyNames.DocRc.Cito,
                        PropertyNames.DocRc.Note,
                        PropertyNames.DocRc.Nothardcopy,
                        PropertyNames.DocRc.IsnDelivery) &&
                        (await OriginalDocRcSecurityService.CanReadAsync(cancellationToken)))
                    {
                        if (OriginalDocRcSecurityService.VcModeAcordCanRead() || OriginalDocRcSecurityService.VcModeRepeatCanRead())
                        {
                            checkRight = false;
                        }
                    }
                    if (checkRight && !(await OriginalDocRcSecurityService.CanEditAsync(cancellationToken)))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.EditRc);
                    }
                }
            }

            // Outside registration mode, changing FreeNum or OrderNum needs the EditFreeNum
            // absolute right. Changing ControlState needs OnControl in any mode.
            if (!Context.IsRcSaveModeRegistr() && entityEntry.AnyFieldsChanged(PropertyNames.DocRc.FreeNum, PropertyNames.DocRc.OrderNum))
            {
                if (!User.HasDeloRight(AbsoluteRightDelo.EditFreeNum))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.EditFreeNum);
                }
            }

            if (entityEntry.AnyFieldsChanged(PropertyNames.DocRc.ControlState) &&
                !User.HasDeloRight(AbsoluteRightDelo.OnControl))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.OnControl);
            }

            if (!Context.IsRcSaveModeRegistr())
            {
                await DataContextHelper.DocRcFunctions.CheckAccessModeChangedAsync(DocRc, Context);
            }
        }
    }

    /// <summary>
    /// Reloads the card's access cards past the cache and clears the Hold flag on every one of
    /// them. It then holds the cards of the fixed department and of the authors, signers, executors
    /// and visa holders, as the group's default rules enable each. Because all holds are cleared
    /// first, a card that no enabled rule matches ends up unheld. The changes are saved at the end.
    /// </summary>
    private async Task ApplyCardRuleReverseAsync(CancellationToken cancellationToken = default)
    {
        var docRules = Docgroup.DocDefaultValues;
        var refAccessCards = await DataContextHelper.GetCollectionAsync(DocRc, p => p.RefAccessCards, cancellationToken, false, CacheUse.Reload);
        var refAccessCardList = refAccessCards.ToList();
        foreach (IRefAccessCard r in refAccessCardList.Where(x => x.Hold == 1))
        {
            DataContext.EnsureTracked(r);
            r.Hold = 0;
        }

        if (docRules.CardIsnW().HasValue)
        {
            var dep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(docRules.CardIsnW().Value, cancellationToken);
            await HoldCardForPersonAsync(dep.Dep, refAccessCardList, cancellationToken);
        }

        if (docRules.CardWhoW())
        {
            // Loaded without tracking but with Person included, so HoldCardForPersonAsync gets the
            // department and nothing else is tracked.
            var docWhos = await DataContext.DocWhos.Where(p => p.IsnDoc == DocRc.IsnDoc).Include(p => p.Person).AsNoTracking().ToListAsync(cancellationToken);
            foreach (IDocWho docWho in docWhos)
            {
                await HoldCardForPersonAsync(docWho.Person, refAccessCardList, cancellationToken);
            }
        }

        if (docRules.CardSignW())
        {
            var docSigns = await DataContext.DocSigns.Where(p => p.IsnDoc == DocRc.IsnDoc).Include(p => p.Person).AsNoTracking().ToListAsync(cancellationToken);
            foreach (IDocSign docSign in docSigns)
            {
                await HoldCardForPersonAsync(docSign.Person, refAccessCardList, cancellationToken);
            }
        }

        if (docRules.CardExecW())
        {
            var docExes = await DataContext.DocExes.Where(p => p.IsnDoc == DocRc.IsnDoc).Include(p => p.Person).AsNoTracking().ToListAsync(cancellationToken);
            foreach (IDocExe docExe in docExes)
            {
                await HoldCardForPersonAsync(docExe.Person, refAccessCardList, cancellationToken);
            }
        }

        if (docRules.CardVisaW())
        {
            var refVisas = await DataContext.RefVisas.Where(p => p.IsnDocOut == DocRc.IsnDoc).Include(p => p.Person).AsNoTracking().ToListAsync(cancellationToken);
            foreach (IRefVisa refVisa in refVisas)
            {
                await HoldCardForPersonAsync(refVisa.Person, refAccessCardList, cancellationToken);
            }
        }

        // The save carries CustomArgumentPrjDocSkipLogic in its context.
        await SaveChangesAsync(context => context.AddArgument(new CustomArgumentPrjDocSkipLogic()), cancellationToken);
    }

    /// <summary>
    /// Acts only on departments with no IsnContact. It loads the department named by DepartmentDue
    /// and finds the access card with the same Due. If one exists, its Hold is set to 1; if not, a
    /// new card is appended and added to the list, so a later person with the same card finds it
    /// there instead of appending it again.
    /// </summary>
    private async Task HoldCardForPersonAsync(IDepartment dep, List<IRefAccessCard> refAccessCardList, CancellationToken cancellationToken = default)
    {
        if (!dep.IsnContact.HasValue)
        {
            var card = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDepartment>(dep.DepartmentDue, cancellationToken);
            var refAccessCard = refAccessCardList.FirstOrDefault(r => r.Due == card.Due);
            if (refAccessCard != null)
            {
                DataContext.EnsureTracked(refAccessCard);
                refAccessCard.Hold = 1;
            }
            else
            {
                refAccessCard = await DocRcHelperService.AppendRefAccessCardAsync(card, cancellationToken);
                refAccessCardList.Add(refAccessCard);
            }
        }
    }
}

/*
 * Builds a new registration card for a document group. It loads the group from the cache, sets the
 * registering card, cabinet and date, and can copy data from a linked document card or a linked
 * project. It then applies default rules and, unless auto-registration is requested, reserves an
 * order number and computes the free number. BuildDocRcAsync is the only public entry. It stores
 * the arguments, user, context, group and a card helper in instance fields that the private fill
 * and copy methods read, so those methods depend on it running first, and overlapping builds on
 * one instance would overwrite each other's state. Which parts are copied depends on a flag string
 * (positional for documents, keyword-based for projects) and on TakeDeleted, which decides whether
 * entries marked deleted are skipped.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Caching;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// Holds per-build state in mutable fields, so each BuildDocRcAsync call reuses and overwrites the
/// values left by the previous one.
/// </summary>
public class DocRcBuilder(
        IDataContext dataContext,
        NumcreationDocRcHelperService numcreationDocRc,
        DocgroupCachingService docgroupCachingService,
        DataContextHelperService dataContextHelperService,
        IMemoryCacheService<IDataContext> cache,
        ILogger<DocRcBuilder> logger)
{
    private readonly IMemoryCacheService<IDataContext> _cache = cache;
    private readonly IDataContext _dataContext = dataContext;
    private readonly NumcreationDocRcHelperService _numcreationDocRc = numcreationDocRc;
    private readonly DataContextHelperService _dataContextHelperService = dataContextHelperService;
    private readonly DocgroupCachingService _docgroupCachingService = docgroupCachingService;
    private readonly ILogger _logger = logger;
    /// <summary>
    /// Current user, read in the project send copy to check the user parameter that decides whether
    /// a send date is filled.
    /// </summary>
    private User? _user;
    private DeloContext? _deloContext;
    /// <summary>
    /// Build arguments. They are null until BuildDocRcAsync assigns them, and the project path may
    /// rewrite their copy-parameter strings.
    /// </summary>
    private BuildDocRcArgs? _regParams;
    /// <summary>
    /// Cached document group entry. Both the class row and the default values come from here, and
    /// BuildDocRcAsync guarantees it is non-null before any fill method runs.
    /// </summary>
    private Docgroup? _docgroup;
    /// <summary>
    /// Helper bound to the card being built. Every Append* call attaches a child row to that card,
    /// so it is created right after the card and before any copying.
    /// </summary>
    private DocRcHelperService? _docRcHelperService;

    /// <summary>
    /// Создание регистрационной карточки
    /// </summary>
    public async Task<IDocRc> BuildDocRcAsync(BuildDocRcArgs regParams, MiddlewareContextBase context)
    {
        // All four assignments come first because the fill methods read these fields instead of
        // taking parameters.
        _regParams = regParams;
        _user = context.GetDeloContext().User;
        _deloContext = context.GetDeloContext();
        _dataContextHelperService.Init(context);

        // The group is read through the caching service. A missing group stops the build before
        // any entity is created.
        _docgroup = await _docgroupCachingService.GetDocgroupAsync(_regParams.DueDocgroup, context.CancellationToken);
        if (_docgroup == null)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND", Resources.DocgroupCl_name);
        }
        var docgroup = _docgroup.DocgroupCl;
        // Only groups whose class row has IsNode equal to 1 may receive cards. Any other value
        // fails with a system error instead of a business error.
        if (docgroup.IsNode != 1L)
        {
            throw new InvalidOperationException(SystemErrors.DOCGROUP_NOT_NODE);
        }

        var docRc = _dataContext.CreateDocRc();
        // The cast of the nullable RcType throws if the group has no card type set, so the card
        // kind always comes from the group.
        docRc.KindDoc = (long)docgroup.RcType!;
        docRc.OrderNum = 0;

        // The registering card is the department found by the view context's current card key. Its
        // node id becomes IsnCardReg, so a department without IsnNode throws here.
        var dueDep = await _dataContextHelperService.GetEntityByPrimaryKeyAsync<IDepartment>(_deloContext.ViewContext.CurrentCardDue, context.CancellationToken);
        docRc.IsnCardReg = dueDep.IsnNode!.Value;
        docRc.IsnCabinetReg = _deloContext.ViewContext.CurrentCabIsn;

        _docRcHelperService = _dataContextHelperService.DocRcHelper(docRc);
        docRc.DueDocgroup = _regParams.DueDocgroup;

        // The requested date is reduced to its date part. Copying from a linked document may later
        // replace it with that document's date.
        docRc.DocDate = _regParams.DocDate.Date;

        // The linked-document fill runs before the date protection check. As a result, a protected
        // group's server date still overrides a date copied from the source document.
        if (_regParams.IsnLinkDoc > 0)
        {
            await FillFromDocAsync(docRc, context);
        }

        // Protected groups always get today's date. Server time is converted to local time, cut to
        // midnight, then converted back to UTC, so the stored value is local midnight expressed in
        // UTC.
        if (docgroup.RegDateProtected == 1)
        {
            docRc.DocDate = (await _docRcHelperService.DbDateTime.UtcNowAsync(context.CancellationToken)).ToLocalTime().Date.ToUniversalTime();
        }


        // A project is used as the source only when no document link is given. If both ids are
        // set, only the document is copied.
        if (_regParams.IsnLinkPrj > 0 && _regParams.IsnLinkDoc is null or 0)
        {
            await FillFromPrjRcAsync(docRc, context);
        }

        // Default rules run after both fill paths, so they see the card with all copied data
        // already in place.
        await _docRcHelperService.ApplyDefaultRulesAsync(context.CancellationToken);

        // Auto-registration skips numbering here. Otherwise numbering runs last because the year
        // of the final DocDate selects the numbering sequence.
        if (_regParams.autoreg != 1L)
        {
            var docGroupClForDocNumberFlag = await _dataContextHelperService.GetDocgroupClWithDocnumberFlagAsync(docgroup, context.CancellationToken);
            // A number is reserved only when the group template uses an order number, no number
            // was copied (OrderNum still 0), and the session id parses as a long, which is passed
            // as the person id. If any of these fails, OrderNum stays as it is.
            if (NumcreationBase.UseOrderNum(docgroup.Shablon) && docRc.OrderNum == 0L
                && long.TryParse(_dataContextHelperService.GetBrirariaSessionId(), out var currentPesronIsn))
            {
                long? numberingDueOrganiz = null;
                // Organization-level numbering adds the node of the organization linked to the
                // current card. Otherwise null is passed and numbering is not split by
                // organization.
                if (NumcreationBase.UseOrgNum(docgroup.Shablon))
                {
                    numberingDueOrganiz = (await _dataContextHelperService.GetLinkedOrganizDepForCurrentCardAsync(context.CancellationToken))?.IsnNode;
                }

                // The reservation uses the group returned by the docnumber-flag lookup, not
                // necessarily the card's own group, together with the DocDate year, the current
                // card, the person and the optional organization.
                docRc.OrderNum = (await _dataContextHelperService.ReserveDocNumAsync(
                    docGroupClForDocNumberFlag.Due,
                    docRc.DocDate.Year,
                    _deloContext.ViewContext.CurrentCardDue,
                    currentPesronIsn,
                    numberingDueOrganiz, context.CancellationToken)).num;
            }

            // A free number already set, for example one copied from the project, is kept.
            // Otherwise it is computed from the card and group after the order number is known.
            if (string.IsNullOrEmpty(docRc.FreeNum))
            {
                docRc.FreeNum = await _numcreationDocRc.CalcFreeNumAsync(docRc, docgroup, context.CancellationToken);
            }
        }
        return docRc;
    }

    /// <summary>
    /// Заполнение регистрационной карточки данными из проекта
    /// </summary>
    private async Task FillFromPrjRcAsync(IDocRc docRc, MiddlewareContextBase context)
    {
        // Loads the project with its security class, dossier link and additional values. The row
        // is read without tracking, so changes to it are not saved.
        var prjRc = await _dataContext.PrjRcs
            .Include(p => p.SecurityCl)
            .Include(p => p.DosPrj).ThenInclude(p => p.Dossier)
            .Include(p => p.ArPrjValue)
            .Where(p => p.IsnPrj == _regParams.IsnLinkPrj).AsNoTracking().FirstOrDefaultAsync(context.CancellationToken);

        if (prjRc == null)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LinkedObjNotFound", BusinessNames.PrjRc_name, BusinessNames.DocRc_name);
        }

        // Projects at stage 9 are rejected before anything is copied to the card.
        if (prjRc.PrjStage == 9)
        {
            throw ErrorHelper.MutationLogicBusinessError<BusinessLogicException>("TASK_124");//Невозможно создать связанный документ для проекта, который находится на стадии "Исключён"
        }

        // With no copy parameters, both strings become empty. No keyword then matches, no optional
        // parts are copied, and an empty executor filter would accept everyone.
        if (string.IsNullOrEmpty(_regParams.PrjCopyParms))
        {
            _regParams.PrjCopyParms = string.Empty;
            _regParams.PrjExecParms = string.Empty;
        }
        // Keywords are matched with string.Contains, so a keyword counts as present whenever it
        // appears anywhere in the string.
        var props = _regParams.PrjCopyParms!;

        var docRules = _docgroup!.DocDefaultValues;

        // A missing electronic flag counts as 0. Only non-electronic cards get a specimen: the
        // group default, or "1" when that default is empty.
        docRc.EDocument = prjRc.EDocument ?? 0;
        if (docRc.EDocument != 1)
        {
            docRc.Specimen = string.IsNullOrEmpty(docRules.Specimen()) ? "1" : docRules.Specimen();
        }
        docRc.IsnNomenc = prjRc.IsnNomenkl;
        if (prjRc.IsnDocvid != 0)
        {
            docRc.IsnDocvid = prjRc.IsnDocvid;
        }

        // When the group allows copying the number and none is set yet, the project's free number
        // is reused and the order number is parsed from it. A nonzero result stops BuildDocRcAsync
        // from reserving a new number.
        if (string.IsNullOrEmpty(docRc.FreeNum) && _docgroup!.DocgroupCl.CopyNumberFlag == 1)
        {
            docRc.FreeNum = prjRc.FreeNum;
            docRc.OrderNum = NumcreationBase.CalcOrderNum(prjRc.FreeNum);
        }

        // Under auto-registration with a dossier-numbered template, the card is placed into the
        // project's dossier, which must exist.
        if (_regParams.autoreg == 1L && NumcreationBase.UseDosNum(_docgroup.DocgroupCl.Shablon))
        {
            if (prjRc.DosPrj == null || prjRc.DosPrj.Dossier == null)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DOSSIER_IN_PRJ_NOT_FOUND");
            }

            var dossierSecurity = _dataContextHelperService.DossierSecurity(prjRc.DosPrj.Dossier);

            // Rights are checked unless verification is explicitly false, so null means check. The
            // build fails only when the user is neither the dossier owner nor allowed to edit its
            // documents.
            var insertInCaseEnabled = context.GetVerifyRights() != false;
            if (insertInCaseEnabled)
            {
                insertInCaseEnabled = await dossierSecurity.IsOwnerAsync(context.CancellationToken) == false;
            }

            if (insertInCaseEnabled)
            {
                insertInCaseEnabled = await dossierSecurity.CanEditDocsAsync(context.CancellationToken) == false;
            }

            if (insertInCaseEnabled)
            {
                throw ErrorHelper.MutationLogicBusinessError<BusinessLogicException>("OTHER_138");
            }

            // The dossier link is wired on both sides and marked as added, so it is stored
            // together with the card.
            var newDosDoc = _dataContext.CreateDosDoc();
            newDosDoc.IsnDossier = prjRc.DosPrj.Dossier.IsnDossier;
            newDosDoc.Dossier = prjRc.DosPrj.Dossier;
            newDosDoc.DocRc = docRc;

            docRc.DosDocs.Add(newDosDoc);
            _dataContext.SetAddedState(newDosDoc);
        }
        // Consists falls back to the group default whenever it is still empty, even if CONSISTS
        // was not requested.
        if (props.Contains("CONSISTS")) { docRc.Consists = prjRc.Consists; }
        if (string.IsNullOrEmpty(docRc.Consists)) { docRc.Consists = docRules.Consists(); }
        if (props.Contains("SECURLEVEL")) { docRc.Securlevel = prjRc.Securlevel; }
        if (props.Contains("ANNOTAT")) { docRc.Annotat = prjRc.Annotat; }
        if (props.Contains("NOTE")) { docRc.Note = prjRc.Note; }

        // Visa and sign rows are loaded once and shared by both blocks below, which split them by
        // Kind.
        if (props.Contains("VISA") || props.Contains("SIGN"))
        {
            prjRc.PrjVisaSigns = await _dataContext.PrjVisaSigns.Include(vs => vs.PersonDepartment).Include(vs => vs.VisaTypeCl).Where(x => x.IsnPrj == prjRc.IsnPrj).AsNoTracking().ToListAsync(context.CancellationToken);
        }

        if (props.Contains("SIGN"))
        {
            // Signs and then visas are appended in ascending Weight order, which keeps the
            // project's order on the card.
            var prjDocSigns = prjRc.PrjVisaSigns.Where(vs => vs.Kind == VisaSignKind.Sign).OrderBy(vs => vs.Weight);
            foreach (var item in prjDocSigns)
            {
                await CopyDocSignAsync(item, context.CancellationToken);
            }

        }
        if (props.Contains("VISA"))
        {
            var prjRefVisas = prjRc.PrjVisaSigns.Where(vs => vs.Kind == VisaSignKind.Visa).OrderBy(vs => vs.Weight);
            foreach (var item in prjRefVisas)
            {
                await CopyRefVisaAsync(item, context.CancellationToken);
            }
        }

        if (props.Contains("PERSON_EXE"))
        {
            var execFilter = _regParams.PrjExecParms!;
            prjRc.PrjExecs = await _dataContext.PrjExecs.Include(e => e.Person).Where(x => x.IsnPrj == prjRc.IsnPrj).AsNoTracking().ToListAsync(context.CancellationToken);
            // Under auto-registration, if the executor filter matches nobody, it is cleared so
            // that all executors are copied instead of none.
            if (_regParams.autoreg == 1L && prjRc.PrjExecs.Any(e => NeedCopyPrjExec(e, execFilter)) == false)
            {
                execFilter = string.Empty;
            }
            foreach (var item in prjRc.PrjExecs.Where(e => NeedCopyPrjExec(e, execFilter)))
            {
                await _docRcHelperService!.AppendDocExeAsync(item.Person, context.CancellationToken);
            }
        }

        if (props.Contains("RUB"))
        {
            prjRc.PrjRefRubrics = await _dataContext.PrjRefRubrics.Include(r => r.RubricCl).Where(x => x.IsnRefPrj == prjRc.IsnPrj).AsNoTracking().ToListAsync(context.CancellationToken);

            foreach (var item in prjRc.PrjRefRubrics)
            {
                await _docRcHelperService!.AppendRefRubricAsync(item.RubricCl, context.CancellationToken);
            }
        }
        if (props.Contains("LINK"))
        {
            // Links whose IsnRefDoc equals the project id are copied one by one. CopyRefLinkAsync
            // decides the target type for each.
            prjRc.RefLinks = await _dataContext.RefLinks.Where(x => x.IsnRefDoc == prjRc.IsnPrj).AsNoTracking().ToListAsync(context.CancellationToken);

            foreach (var item in prjRc.RefLinks)
            {
                await CopyRefLinkAsync(item, context.CancellationToken);
            }
        }

        // The link to the project itself is always added, whatever the parameters. It prefers a
        // non-deleted class with direction 1 and project type, then any non-deleted class with
        // direction 1, and fails if neither exists.
        var linkClList = await _cache.GetOrCreateTableAsync<ILinkCl>(context.CancellationToken);
        var projLinkCl = linkClList.Where(l => l.Deleted == 0 && (l.LinkDir == 1 && l.LinkType == LinkType.Project)).FirstOrDefault()
                         ?? linkClList.Where(l => l.Deleted == 0 && l.LinkDir == 1).FirstOrDefault();

        if (projLinkCl == null)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LINK_CL_PROJECT_NOT_FOUND");
        }

        await _docRcHelperService!.AppendRefLinkAsync(projLinkCl.IsnLclassif, prjRc, null, null, context.CancellationToken);

        if (props.Contains("SND"))
        {
            prjRc.PrjRefSends = await _dataContext.PrjRefSends.Include(x => x.Department)
                .Include(x => x.Contact)
                .Include(x => x.OrganizCl)
                .Include(x => x.Citizen)
                .Where(x => x.IsnRefDoc == prjRc.IsnPrj).AsNoTracking().ToListAsync(context.CancellationToken);

            DocRcInstanceEnumerator? enumerator = null;
            // An instance enumerator is built only if some send targets a department, because only
            // the department branch of CopyRefSendAsync uses it.
            if (prjRc.PrjRefSends.Any(p => p.DueDep != null))
            {
                enumerator = await _dataContextHelperService.CreateDocRcInstanceEnumeratorAsync(docRc, MarkMode.PrjExecWithNameCounter, context.CancellationToken);
            }

            foreach (var item in prjRc.PrjRefSends)
            {
                await CopyRefSendAsync(docRc, item, enumerator, context);
            }
        }

        if (props.Contains("AR_VAL"))
        {
            await _docRcHelperService!.AppendArValuesAsync(prjRc.ArPrjValue, context.CancellationToken);
        }

        if (props.Contains("FILE"))
        {
            // WithoutTempRc is nullable, and only an explicit true is passed as true.
            await _docRcHelperService!.CopyRefFilesAsync(prjRc, context, _regParams.WithoutTempRc == true);
        }
    }

    /// <summary>
    /// An empty filter accepts every executor. Otherwise each listed right must equal 1 on the
    /// executor, so all rights are combined with AND. For example, a filter naming CAN_MANAGE_SIGN
    /// and CAN_WORK_WITH_FILES rejects an executor with CanManageSign 1 and CanWorkWithFiles 0.
    /// </summary>
    private static bool NeedCopyPrjExec(IPrjExec exec, string copy_filter)
    {
        if (string.IsNullOrEmpty(copy_filter))
        {
            return true;
        }

        if (copy_filter.Contains("CAN_MANAGE_APPROVAL") && exec.CanManageApproval != 1)
        {
            return false;
        }

        if (copy_filter.Contains("CAN_MANAGE_ENDORSE") && exec.CanManageEndorse != 1)
        {
            return false;
        }

        if (copy_filter.Contains("CAN_MANAGE_SIGN") && exec.CanManageSign != 1)
        {
            return false;
        }

        if (copy_filter.Contains("CAN_WORK_WITH_PRJ") && exec.CanWorkWithPrj != 1)
        {
            return false;
        }

        if (copy_filter.Contains("CAN_MANAGE_EXEC") && exec.CanManageExec != 1)
        {
            return false;
        }

        if (copy_filter.Contains("CAN_WORK_WITH_FILES") && exec.CanWorkWithFiles != 1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Заполнение регистрационной карточки данными из карточки документа
    /// </summary>
    private async Task FillFromDocAsync(IDocRc docRc, MiddlewareContextBase context)
    {
        // Loads the linked card with its security class, group and additional values, without
        // tracking.
        var linkedDocRc = await _dataContext.DocRcs
            .Include(p => p.SecurityCl)
            .Include(p => p.DocgroupCl)
            .Include(p => p.ArRcValue)
            .Where(p => p.IsnDoc == _regParams.IsnLinkDoc).AsNoTracking().FirstOrDefaultAsync(context.CancellationToken);

        var docRcSecurity = _dataContextHelperService.DocRcSecurity(linkedDocRc);

        if (linkedDocRc == null)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LinkedObjNotFound", BusinessNames.DocRc_name, BusinessNames.DocRc_name);
        }

        // The read right is checked unless verification is explicitly false. Without it, the build
        // stops before anything is copied from the linked card.
        if (context.GetVerifyRights() != false && await docRcSecurity.CanReadAsync(context.CancellationToken) == false)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LinkedDocRcHasNotReadPermission", BusinessNames.DocRc_name);
        }

        // Related rows are preloaded by source kind: letters only for outgoing cards, and
        // correspondents and DocWho for incoming and outgoing cards. Later blocks read these
        // collections directly.
        if (linkedDocRc.KindDoc == (long)DocRcKind.Outgoing)
        {
            linkedDocRc.RefLetters = await _dataContext.RefLetters.Include(x => x.Citizen).Where(x => x.IsnDocInp == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);
        }
        if (linkedDocRc.KindDoc == (long)DocRcKind.Incoming || linkedDocRc.KindDoc == (long)DocRcKind.Outgoing)
        {
            linkedDocRc.RefCorresps = await _dataContext.RefCorresps.Include(x => x.Contact).Where(x => x.IsnDocInp == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);
            linkedDocRc.DocWho = await _dataContext.DocWhos.Include(x => x.Person).Where(x => x.IsnDoc == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);
        }

        _ = _docgroup!.DocDefaultValues;

        // The link back to the source card is always added, using the link class and transparency
        // values from the arguments.
        await _docRcHelperService!.AppendRefLinkAsync(_regParams.IsnCllink, linkedDocRc, _regParams.Transparent, _regParams.TransparentPare, context.CancellationToken);

        _dataContextHelperService.DocRcFunctions.SetSpecimenAndEDocumentBuilder(docRc, linkedDocRc, _docgroup);

        // Positions of CopyShablon, where '1' means copy: 0 annotation, 1 rubrics, 2 security
        // level, 3 signs, 4 executors, 5 visas, 6 sends, 7 correspondents or letters, 8 DocWho, 9
        // cover correspondents, 10 delivery, 11 date, 12 consists, 13 files, 14 note, 15 Soisp
        // rows, 16 additional values, 17 journals. Positions 0 to 16 are read without a length
        // check, and only 17 is optional.
        var properties = _regParams.CopyShablon.ToCharArray();

        if (properties[0] == '1')
        {
            docRc.Annotat = linkedDocRc.Annotat;
        }

        if (properties[1] == '1')
        {
            linkedDocRc.RefRubrics = await _dataContext.RefRubrics.Include(x => x.RubricCl).Where(x => x.IsnRefDoc == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);

            foreach (var item in linkedDocRc.RefRubrics)
            {
                // With TakeDeleted equal to 0, entries whose referenced classifier or person is
                // marked deleted are skipped. The same rule repeats in every copy loop below.
                if (_regParams.TakeDeleted == 0 && item.RubricCl.Deleted == 1)
                {
                    continue;
                }
                await _docRcHelperService.AppendRefRubricAsync(item.RubricCl, context.CancellationToken);
            }
        }

        // The security level is copied only when its classifier is not deleted, whatever
        // TakeDeleted says.
        if (properties[2] == '1' && linkedDocRc.SecurityCl.Deleted == 0)
        {
            docRc.Securlevel = linkedDocRc.Securlevel;
        }

        // Signs, executors and visas are copied only from an internal source card, whatever the
        // target kind is.
        if (properties[3] == '1' && linkedDocRc.KindDoc == (long)DocRcKind.Internal)
        {
            linkedDocRc.DocSigns = await _dataContext.DocSigns.Include(x => x.Person).Where(x => x.IsnDoc == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);

            foreach (var item in linkedDocRc.DocSigns)
            {
                if (_regParams.TakeDeleted == 0 && item.Person.Deleted == 1)
                {
                    continue;
                }
                await _docRcHelperService.AppendDocSignAsync(item.Person, context.CancellationToken);
            }
        }

        if (properties[4] == '1' && linkedDocRc.KindDoc == (long)DocRcKind.Internal)
        {
            linkedDocRc.DocExes = await _dataContext.DocExes.Include(x => x.Person).Where(x => x.IsnDoc == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);
            foreach (var item in linkedDocRc.DocExes)
            {
                if (_regParams.TakeDeleted == 0 && item.Person.Deleted == 1)
                {
                    continue;
                }
                await _docRcHelperService.AppendDocExeAsync(item.Person, context.CancellationToken);
            }
        }
        if (properties[5] == '1' && linkedDocRc.KindDoc == (long)DocRcKind.Internal)
        {
            linkedDocRc.RefVisas = await _dataContext.RefVisas.Include(x => x.Person).Where(x => x.IsnDocOut == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);
            foreach (var item in linkedDocRc.RefVisas)
            {
                if (_regParams.TakeDeleted == 0 && item.Person.Deleted == 1)
                {
                    continue;
                }
                await _docRcHelperService.AppendRefVisaAsync(item.Person, context.CancellationToken);
            }
        }
        if (properties[12] == '1')
        {
            docRc.Consists = linkedDocRc.Consists;
        }

        if (properties[6] == '1')
        {
            linkedDocRc.RefSends = await _dataContext.RefSends.Include(x => x.Department)
                .Include(x => x.Contact)
                .Include(x => x.Citizen)
                .Where(x => x.IsnRefDoc == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);

            DocRcInstanceEnumerator? enumerator = null;
            // An enumerator is needed only when the two groups differ in copy counting or their
            // specimen lists differ or fail to parse. When the specimens match, it stays null and
            // department sends keep the source's Consists and FlagOriginal.
            if (linkedDocRc.RefSends.Any(s => s.DueDep != null))
            {
                if (_docgroup.DocgroupCl.IsCopycount != linkedDocRc.DocgroupCl.IsCopycount ||
                    !DocRcInstanceEnumerator.TryParseSpecimen(docRc.Specimen, out var specimenOne) ||
                    !DocRcInstanceEnumerator.TryParseSpecimen(linkedDocRc.Specimen, out var specimenTwo) ||
                    !specimenOne.SequenceEqual(specimenTwo))
                {
                    _logger.LogInformation(string.Format(
                        LogMessages.LogInitDocRcEnumerator,
                        _docgroup.DocgroupCl.IsCopycount, linkedDocRc.DocgroupCl.IsCopycount,
                        docRc.Specimen, linkedDocRc.Specimen));

                    enumerator = await _dataContextHelperService.CreateDocRcInstanceEnumeratorAsync(docRc, MarkMode.PrjExecWithNameCounter, context.CancellationToken);
                }
            }


            // A send counts as a contact send if it has a contact, as a citizen send if it has a
            // citizen, and as a department send otherwise. Only department sends use the
            // enumerator.
            foreach (var item in linkedDocRc.RefSends)
            {
                if (item.Contact != null)
                {
                    if (_regParams.TakeDeleted == 0 && item.Contact.Deleted == 1)
                    {
                        continue;
                    }
                    await CopyRefSendAsync(item, null, context.CancellationToken);
                }
                else if (item.Citizen != null)
                {
                    if (_regParams.TakeDeleted == 0 && item.Citizen.Deleted == 1)
                    {
                        continue;
                    }
                    await CopyRefSendAsync(item, null, context.CancellationToken);
                }
                else
                {
                    if (_regParams.TakeDeleted == 0 && item.Department.Deleted == 1)
                    {
                        continue;
                    }
                    await CopyRefSendAsync(item, enumerator, context.CancellationToken);
                }
            }
        }

        // What is copied depends on the pair of target and source kinds. Incoming from incoming
        // takes the "To" correspondents. Outgoing from outgoing takes the letters. Internal from
        // incoming turns correspondents into sends, and internal from outgoing turns letters into
        // citizen sends. Any other pair copies nothing.
        if (properties[7] == '1')
        {
            switch (docRc.KindDoc)
            {
                case (long)DocRcKind.Incoming:
                    switch (linkedDocRc.KindDoc)
                    {
                        case (long)DocRcKind.Incoming:
                            foreach (var item in linkedDocRc.RefCorresps.Where(c => c.CorrespKind == CorrespKind.To))
                            {
                                if (_regParams.TakeDeleted == 0 && item.Contact.Deleted == 1)
                                {
                                    continue;
                                }
                                await CopyRefCorrespAsync(item, context.CancellationToken);
                            }
                            break;
                    }
                    break;
                case (long)DocRcKind.Outgoing:
                    switch (linkedDocRc.KindDoc)
                    {
                        case (long)DocRcKind.Outgoing:
                            foreach (var item in linkedDocRc.RefLetters)
                            {
                                if (_regParams.TakeDeleted == 0 && item.Citizen.Deleted == 1)
                                {
                                    continue;
                                }
                                await CopyRefLetterAsync(item, context.CancellationToken);
                            }
                            break;
                    }
                    break;
                case (long)DocRcKind.Internal:
                    switch (linkedDocRc.KindDoc)
                    {
                        case (long)DocRcKind.Incoming:
                            foreach (var item in linkedDocRc.RefCorresps)
                            {
                                if (_regParams.TakeDeleted == 0 && item.Contact.Deleted == 1)
                                {
                                    continue;
                                }
                                await _docRcHelperService.AppendRefSendAsync(item.Contact, context.CancellationToken);
                            }
                            break;
                        case (long)DocRcKind.Outgoing:
                            foreach (var item in linkedDocRc.RefLetters)
                            {
                                if (_regParams.TakeDeleted == 0 && item.Citizen.Deleted == 1)
                                {
                                    continue;
                                }
                                IRefSend send = await _docRcHelperService.AppendRefSendAsync(item.Citizen, context.CancellationToken);
                                // The e-mail stored in the source's additional value
                                // BrirariaIrEMail replaces the send address only when it is not
                                // blank.
                                if (linkedDocRc.ArRcValue != null)
                                {
                                    var emailFromLetters = _dataContextHelperService.
                                            GetValueOrDefault<string>(linkedDocRc.ArRcValue, "BrirariaIrEMail");
                                    if (!string.IsNullOrWhiteSpace(emailFromLetters))
                                    {
                                        send.EAddress = emailFromLetters;
                                    }
                                }
                            }
                            break;
                    }
                    break;
            }

        }
        if (properties[8] == '1' && docRc.KindDoc != (long)DocRcKind.Internal)
        {
            foreach (var item in linkedDocRc.DocWho)
            {
                if (_regParams.TakeDeleted == 0 && item.Person.Deleted == 1)
                {
                    continue;
                }
                await _docRcHelperService.AppendDocWhoAsync(item.Person, context.CancellationToken);
            }
        }
        // Cover correspondents become sends on an internal card, and only those with a positive
        // contact id. On other kinds they are copied as correspondents together with their number
        // and date.
        if (properties[9] == '1')
        {
            foreach (var item in linkedDocRc.RefCorresps.Where(cor => cor.CorrespKind == CorrespKind.Cover))
            {
                if (_regParams.TakeDeleted == 0 && item.Contact.Deleted == 1)
                {
                    continue;
                }
                if (docRc.KindDoc == (long)DocRcKind.Internal)
                {
                    if (item.IsnContact > 0)
                    {
                        await _docRcHelperService.AppendRefSendAsync(item.Contact, context.CancellationToken);
                    }
                }
                else
                {
                    await CopyRefCorrespAsync(item, context.CancellationToken);
                }
            }
        }
        if (properties[10] == '1' && docRc.KindDoc != (long)DocRcKind.Internal)
        {
            if (linkedDocRc.IsnDelivery != null)
            {
                // The delivery type is copied when deleted entries are allowed or when its cached
                // classifier row is not deleted.
                if (_regParams.TakeDeleted == 1 || (await _cache.GetOrCreateTableAsync<IDeliveryCl>(context.CancellationToken)).Where(x => x.IsnLclassif == linkedDocRc.IsnDelivery).FirstOrDefault()!.Deleted == 0)
                {
                    docRc.IsnDelivery = linkedDocRc.IsnDelivery;
                }
            }
        }
        // The copied date can still be replaced later in BuildDocRcAsync if the group protects the
        // registration date.
        if (properties[11] == '1')
        {
            docRc.DocDate = linkedDocRc.DocDate;
        }

        if (properties[13] == '1')
        {
            await _docRcHelperService.CopyRefFilesAsync(linkedDocRc, context, _regParams.WithoutTempRc == true);
        }

        if (properties[14] == '1')
        {
            docRc.Note = linkedDocRc.Note;
        }

        // Soisp rows are copied only from an internal source card.
        if (properties[15] == '1')
        {
            switch (linkedDocRc.KindDoc)
            {
                case (long)DocRcKind.Internal:
                    linkedDocRc.RefSoisps = await _dataContext.RefSoisps.Include(x => x.Contact)
                    .Where(x => x.IsnDocOut == linkedDocRc.IsnDoc).AsNoTracking().ToListAsync(context.CancellationToken);

                    foreach (var item in linkedDocRc.RefSoisps)
                    {
                        if (_regParams.TakeDeleted == 0 && item.Contact.Deleted == 1)
                        {
                            continue;
                        }
                        await CopyRefSoispAsync(item, context.CancellationToken);
                    }
                    break;
            }
        }
        if (properties[16] == '1')
        {
            await _docRcHelperService.AppendArValuesAsync(linkedDocRc.ArRcValue, context.CancellationToken);
        }
        // Journal copying is the only flag that checks the length, so a 17-character CopyShablon
        // simply skips it. The loaded journals are ordered by send date and then by id before the
        // builder receives them.
        if ((properties.Length > 17) &&
            (properties[17] == '1'))
        {
            linkedDocRc.Journals = await _dataContext.Journals
                .Include(x => x.NomenklCl.Department)
                .Include(x => x.AdresatDepartment)
                .Where(x => x.IsnDoc == linkedDocRc.IsnDoc)
                .OrderBy(x => x.SendDate)
                .ThenBy(x => x.IsnJournal)
                .AsNoTracking()
                .ToListAsync(context.CancellationToken);

            await _dataContextHelperService.DocRcFunctions.AppendJournalsBuilderAsync(docRc, linkedDocRc, _regParams, context);
        }
    }

    /// <summary>
    /// Recreates one project link on the new card. A link with no linked document keeps only its
    /// URL. A task link points to a project, and a document kind points to a card, both carrying
    /// transparency from the link and its pair and the linked number. Other kinds are ignored.
    /// </summary>
    private async Task CopyRefLinkAsync(IRefLink reflink, CancellationToken cancellationToken = default)
    {
        if (reflink.IsnLinkedDoc == null)
        {
            (await _docRcHelperService!.AppendRefLinkAsync(reflink.IsnCllink, null, null, null, cancellationToken)).UrlStr = reflink.UrlStr;
        }
        else if (reflink.KindLinkedDoc == (long)LinkedDocType.Task)
        {
            var prj = await _dataContextHelperService.GetEntityByPrimaryKeyAsync<IPrjRc>(reflink.IsnLinkedDoc, cancellationToken);
            var linkParent = await _dataContextHelperService.GetPareRefLinkAsync(reflink, cancellationToken);
            (await _docRcHelperService!.AppendRefLinkAsync(reflink.IsnCllink, prj, reflink.Transparent, linkParent.Transparent, cancellationToken)).LinkedNum = reflink.LinkedNum;
        }
        else if (reflink.KindLinkedDoc == (long)LinkedDocType.Incoming || reflink.KindLinkedDoc == (long)LinkedDocType.Outgoing || reflink.KindLinkedDoc == (long)LinkedDocType.Internal)
        {
            var doc = await _dataContextHelperService.GetEntityByPrimaryKeyAsync<IDocRc>(reflink.IsnLinkedDoc, cancellationToken);
            var linkParent = await _dataContextHelperService.GetPareRefLinkAsync(reflink, cancellationToken);
            (await _docRcHelperService!.AppendRefLinkAsync(reflink.IsnCllink, doc, reflink.Transparent, linkParent.Transparent, cancellationToken)).LinkedNum = reflink.LinkedNum;
        }
    }

    /// <summary>
    /// Copies one project send. Department sends go through the enumerator. Contact and citizen
    /// sends also copy Consists, delivery and sending type. Note, e-mail and address are copied in
    /// every case, and the sending type is corrected afterwards.
    /// </summary>
    private async Task CopyRefSendAsync(IDocRc docRc, IPrjRefSend psnd, DocRcInstanceEnumerator? enumerator, IMiddlewareContext context)
    {
        IRefSend send;

        if (psnd.DueDep != null)
        {
            send = await _docRcHelperService!.AppendRefSendAsync(psnd.Department!, enumerator, context.CancellationToken);
        }
        else if (psnd.IsnContact != null)
        {
            send = await _docRcHelperService!.AppendRefSendAsync(psnd.Contact!, context.CancellationToken);
            // The send person is copied only when the appended send points at the organization
            // itself or at the same contact object as the source.
            if (send.IsnContact == send.Contact.IsnOrganiz || psnd.Contact == send.Contact)
            {
                send.SendPerson = psnd.SendPerson;
            }
            send.Consists = psnd.Consists;
            send.IsnDelivery = psnd.IsnDelivery;
            _dataContextHelperService.RefSendFunctions.SetCopyCommonSendingType(send, psnd.SendingType);
        }
        else
        {
            send = await _docRcHelperService!.AppendRefSendAsync(psnd.Citizen!, context.CancellationToken);
            send.Consists = psnd.Consists;
            send.IsnDelivery = psnd.IsnDelivery;
            _dataContextHelperService.RefSendFunctions.SetCopyCommonSendingType(send, psnd.SendingType);
        }

        send.Note = psnd.Note;
        send.EAddress = psnd.EAddress;
        send.IsnAddress = psnd.IsnAddress;

        _dataContextHelperService.RefSendFunctions.SetCopyCorrectSendingType(send, context);

        // Only department sends can get a send date. The user parameter must allow it and the card
        // must permit marking as sent; the date is then the database time truncated to minutes.
        if (send.DueDep != null)
        {
            var rsInnerFillSendDateEnabled = _user!.UserParms.RsInnerFillSendDate();
            if (rsInnerFillSendDateEnabled)
            {
                rsInnerFillSendDateEnabled = await _dataContextHelperService.DocRcFunctions.CanMarkSendAsync(docRc, context);
            }

            if (rsInnerFillSendDateEnabled)
            {
                send.SendDate = (await _docRcHelperService!.DbDateTime.UtcNowAsync(context.CancellationToken)).TruncateToMin();
                // Under auto-registration, a FlagOriginal of 3 or null is replaced by 4.
                if (_regParams!.autoreg == 1L && (send.FlagOriginal == 3L || send.FlagOriginal == null))
                {
                    send.FlagOriginal = 4L;
                }
            }
        }
    }

    /// <summary>
    /// Copies one send from a linked card. Department sends take Consists and FlagOriginal from the
    /// source only when no enumerator was supplied. Contact sends keep the send person under the
    /// same rule as the project copy. Citizen sends copy nothing beyond the append.
    /// </summary>
    private async Task CopyRefSendAsync(IRefSend send, DocRcInstanceEnumerator? enumerator, CancellationToken cancellationToken)
    {
        IRefSend newSend;

        if (send.DueDep != null)
        {
            newSend = await _docRcHelperService!.AppendRefSendAsync(send.Department!, enumerator, cancellationToken);
            if (enumerator == null)//перечислитель создан по новой и уже в конструкторе установил консолидацию и оригинал отправки
            {
                newSend.Consists = send.Consists;
                newSend.FlagOriginal = send.FlagOriginal;
            }
        }
        else if (send.IsnContact != null)
        {
            newSend = await _docRcHelperService!.AppendRefSendAsync(send.Contact!, cancellationToken);
            if (newSend.IsnContact == newSend.Contact.IsnOrganiz || send.Contact == newSend.Contact)
            {
                newSend.SendPerson = send.SendPerson;
            }
        }
        else
        {
            newSend = await _docRcHelperService!.AppendRefSendAsync(send.Citizen!, cancellationToken);
        }
    }

    /// <summary>
    /// The appended Soisp row takes the source's date, number and person.
    /// </summary>
    private async Task CopyRefSoispAsync(IRefSoisp value, CancellationToken cancellationToken = default)
    {
        var param = await _docRcHelperService!.AppendRefSoispAsync(value.Contact, cancellationToken);
        param.SoispDate = value.SoispDate;
        param.SoispNum = value.SoispNum;
        param.SoispPerson = value.SoispPerson;
    }

    private async Task CopyRefLetterAsync(IRefLetter value, CancellationToken cancellationToken = default)
    {
        var param = await _docRcHelperService!.AppendRefLetterAsync(value.Citizen, cancellationToken);

        param.Needanswer = value.Needanswer;
        param.TelNum = value.TelNum;
    }

    /// <summary>
    /// Number and date are copied only for cover correspondents. The remaining fields are copied
    /// for every kind, and the new row is returned.
    /// </summary>
    private async Task<IRefCorresp> CopyRefCorrespAsync(IRefCorresp value, CancellationToken cancellationToken = default)
    {
        var param = await _docRcHelperService!.AppendRefCorrespAsync(value.Contact, value.CorrespKind, cancellationToken);
        if (param.CorrespKind == CorrespKind.Cover)
        {
            param.CorrespNum = value.CorrespNum;
            param.CorrespDate = value.CorrespDate;
        }
        param.CorrespSign = value.CorrespSign;
        param.TelNum = value.TelNum;

        param.Annotat = value.Annotat;
        param.DocName = value.DocName;
        param.Consists = value.Consists;
        param.Note = value.Note;
        return param;
    }

    /// <summary>
    /// Visa date and note are filled only when the project visa has a reply date. The note is the
    /// visa type name followed by the reply text in parentheses, for example "Agreed (see
    /// remarks)". It is cut to 2000 characters, and extra visa logic runs in every case.
    /// </summary>
    private async Task CopyRefVisaAsync(IPrjVisaSign value, CancellationToken cancellationToken = default)
    {
        var param = await _docRcHelperService!.AppendRefVisaAsync(value.PersonDepartment, cancellationToken);
        if (value.RepDate.HasValue)
        {
            param.VisaDate = value.RepDate;
            param.Note = (value.VisaTypeCl != null ? value.VisaTypeCl.ClassifName : "") + (!string.IsNullOrEmpty(value.RepText) ? " (" + value.RepText + ")" : "");
            if (param.Note!.Length > 2000)
            {
                param.Note = param.Note.Substring(0, 2000);
            }
        }

        await _dataContextHelperService.PrjVisaFunctions.CopyVisaAdditionalLogicAsync(value, param, cancellationToken);
    }

    private async Task CopyDocSignAsync(IPrjVisaSign value, CancellationToken cancellationToken = default)
    {
        // The sign date is taken from the reply date, so a sign without a reply gets a null date.
        var param = await _docRcHelperService!.AppendDocSignAsync(value.PersonDepartment, cancellationToken);
        param.SignDate = value.RepDate;
    }
}

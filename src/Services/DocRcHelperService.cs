using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.AppCache;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Caching;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Fills one registration card: its rows, defaults and attributes.
    /// </summary>
    public class DocRcHelperService : BasePrjDocHelperService
    {
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly DocgroupCachingService _docgroupCachingService;
        private readonly IMemoryCacheService<IDataContext> _cache;
        private readonly DbModelCachingService<IDataContext> _dbModelCachingService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IDbDateTime _dbDateTime;
        private readonly IDocRc _docRc;

        public DocRcHelperService(IDataContext dataContext, DataContextHelperService dataContextHelper, DocgroupCachingService docgroupCachingService,
            IMemoryCacheService<IDataContext> cache, DbModelCachingService<IDataContext> dbModelCachingService, IServiceProvider serviceProvider,
            IDbDateTime dbDateTime, IDocRc docRc)
            : base(dataContext, dataContextHelper, cache, docgroupCachingService, serviceProvider)
        {
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _docgroupCachingService = docgroupCachingService;
            _cache = cache;
            _dbModelCachingService = dbModelCachingService;
            _serviceProvider = serviceProvider;
            _dbDateTime = dbDateTime;
            _docRc = docRc;
        }

        /// <summary>
        /// A default value of the docgroup (by its id), 0 when the docgroup sets none.
        /// </summary>
        protected override long GetDefaultValue(Caching.Model.Docgroup docgroup, string id)
            => docgroup.DocDefaultValues.GetValueAsNullableLong(id) ?? 0;

        /// <summary>
        /// The database clock.
        /// </summary>
        public IDbDateTime DbDateTime => _dbDateTime;

        /// <summary>
        /// Fills the card's empty fields from its docgroup's default values (both parts).
        /// </summary>
        public Task ApplyDefaultRulesAsync(CancellationToken cancellationToken = default)
            => ApplyDefaultRulesAsync(ApplyDefaultRulesPart.All, cancellationToken);

        /// <summary>
        /// Fills the card's empty fields from its docgroup's default values: the properties part
        /// sets copies (Specimen), consists and delivery; a value the card already has is kept.
        /// </summary>
        internal async Task ApplyDefaultRulesAsync(ApplyDefaultRulesPart part, CancellationToken cancellationToken = default)
        {
            var docgroup = await _docgroupCachingService.GetDocgroupAsync(_docRc.DueDocgroup, cancellationToken);
            var rules = docgroup.DocDefaultValues;

            if (part == ApplyDefaultRulesPart.All || part == ApplyDefaultRulesPart.Properties)
            {
                if (string.IsNullOrEmpty(_docRc.Specimen) && !string.IsNullOrEmpty(rules.Specimen()))
                {
                    _docRc.Specimen = rules.Specimen();
                }

                if (string.IsNullOrEmpty(_docRc.Consists) && !string.IsNullOrEmpty(rules.Consists()))
                {
                    _docRc.Consists = rules.Consists();
                }

                _docRc.IsnDelivery ??= rules.IsnDelivery();
            }
        }

        /// <summary>
        /// Checks the given mandatory rules (keys of <see cref="DocDefaultValuesExtensions.AllMandatoryRules"/>)
        /// that the card's docgroup switches on: the field or the rows each rule names must be
        /// filled, the changes of the current save included. The first rule that fails throws
        /// DOC_MANDATORY_RULE with the rule's key; unknown keys are ignored.
        /// </summary>
        public async Task ValidateMandatoryRulesAsync(IEnumerable<string> rules, CancellationToken cancellationToken = default)
        {
            var docgroup = await _docgroupCachingService.GetDocgroupAsync(_docRc.DueDocgroup, cancellationToken);
            var defaults = docgroup.DocDefaultValues;
            var isnDoc = _docRc.IsnDoc;

            foreach (var rule in rules.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var key = rule.ToUpperInvariant();
                if (!defaults.GetValueAsBool(key))
                {
                    continue;
                }

                bool filled = key switch
                {
                    "ANNOTAT_M" => !string.IsNullOrWhiteSpace(_docRc.Annotat),
                    "CONSISTS_M" => !string.IsNullOrWhiteSpace(_docRc.Consists),
                    "TERM_EXEC_M" => _docRc.PlanDate != null,
                    DocDefaultValuesExtensions.ISN_DELIVERY_M => _docRc.IsnDelivery != null,
                    DocDefaultValuesExtensions.CORRESP_M => await HasRowsAsync(_dataContext.RefCorresps.Where(p => p.IsnDocInp == isnDoc),
                        p => p.IsnDocInp == isnDoc, p => p.IsnRefCorresp, cancellationToken),
                    DocDefaultValuesExtensions.DOCSIGN_M => await HasRowsAsync(_dataContext.DocSigns.Where(p => p.IsnDoc == isnDoc),
                        p => p.IsnDoc == isnDoc, p => p.IsnDocSign, cancellationToken),
                    DocDefaultValuesExtensions.DOCWHO_M => await HasRowsAsync(_dataContext.DocWhos.Where(p => p.IsnDoc == isnDoc),
                        p => p.IsnDoc == isnDoc, p => p.IsnDocWho, cancellationToken),
                    DocDefaultValuesExtensions.ISN_PERSON_EXE_M => await HasRowsAsync(_dataContext.DocExes.Where(p => p.IsnDoc == isnDoc),
                        p => p.IsnDoc == isnDoc, p => p.IsnDocExe, cancellationToken),
                    DocDefaultValuesExtensions.SND_M => await HasRowsAsync(_dataContext.RefSends.Where(p => p.IsnRefDoc == isnDoc),
                        p => p.IsnRefDoc == isnDoc, p => p.IsnRefSend, cancellationToken),
                    DocDefaultValuesExtensions.RUB_M => await HasRowsAsync(_dataContext.RefRubrics.Where(p => p.IsnRefDoc == isnDoc),
                        p => p.IsnRefDoc == isnDoc, p => p.IsnRefRubric, cancellationToken),
                    // Card files are the current files (type 1, not versions) of the card.
                    "FILE_M" => await HasRowsAsync(_dataContext.RefFiles.Where(p => p.IsnRefDoc == isnDoc && p.RefFileType == Constants.RefFileType.RefFileDoc),
                        p => p.IsnRefDoc == isnDoc && p.RefFileType == Constants.RefFileType.RefFileDoc, p => p.IsnRefFile, cancellationToken),
                    _ => true,
                };

                if (!filled)
                {
                    throw ErrorHelper.CommonBusinessError<Briraria.Platform.Storage.Exceptions.BusinessLogicException>("DOC_MANDATORY_RULE", key);
                }
            }
        }

        /// <summary>
        /// Whether rows remain once the current save is applied: the saved rows not deleted in
        /// this save, or rows added in it.
        /// </summary>
        private async Task<bool> HasRowsAsync<T>(IQueryable<T> saved, Func<T, bool> belongs, Func<T, long?> key, CancellationToken cancellationToken)
            where T : class, IKeyedEntity
        {
            var deletedKeys = _dataContext.ChangeTracker.Get<T>(e => e.State == EntityState.Deleted)
                .Select(key).ToHashSet();
            if (_dataContext.ChangeTracker.Get<T>(e => e.State == EntityState.Added).Any(belongs))
            {
                return true;
            }
            var savedRows = await saved.AsNoTracking().ToListAsync(cancellationToken);
            return savedRows.Any(p => !deletedKeys.Contains(key(p)));
        }

        /// <summary>
        /// Adds an executor row for the person, unless the card already has one for them.
        /// </summary>
        public Task<IDocExe> AppendDocExeAsync(IDepartment person, CancellationToken cancellationToken = default)
            => Task.FromResult(AppendPersonRow(_docRc.DocExes, _dataContext.CreateDocExe(), person,
                (r, d) => { r.IsnDoc = _docRc.IsnDoc; r.DuePerson = d.Due; r.Person = d; }, r => r.DuePerson, (r, n) => r.Ordernum = n, r => r.Ordernum));

        /// <summary>
        /// Adds a signer row for the person, unless the card already has one for them.
        /// </summary>
        public Task<IDocSign> AppendDocSignAsync(IDepartment person, CancellationToken cancellationToken = default)
            => Task.FromResult(AppendPersonRow(_docRc.DocSigns, _dataContext.CreateDocSign(), person,
                (r, d) => { r.IsnDoc = _docRc.IsnDoc; r.DuePerson = d.Due; r.Person = d; }, r => r.DuePerson, (r, n) => r.Ordernum = n, r => r.Ordernum));

        /// <summary>
        /// Adds an author ("who signed" of an incoming card) row for the person, unless the card
        /// already has one for them.
        /// </summary>
        public Task<IDocWho> AppendDocWhoAsync(IDepartment person, CancellationToken cancellationToken = default)
            => Task.FromResult(AppendPersonRow(_docRc.DocWho, _dataContext.CreateDocWho(), person,
                (r, d) => { r.IsnDoc = _docRc.IsnDoc; r.DuePerson = d.Due; r.Person = d; }, r => r.DuePerson, (r, n) => r.Ordernum = n, r => r.Ordernum));

        /// <summary>
        /// Adds a visa row for the person, unless the card already has one for them.
        /// </summary>
        public Task<IRefVisa> AppendRefVisaAsync(IDepartment person, CancellationToken cancellationToken = default)
            => Task.FromResult(AppendPersonRow(_docRc.RefVisas, _dataContext.CreateRefVisa(), person,
                (r, d) => { r.IsnDocOut = _docRc.IsnDoc; r.DuePerson = d.Due; r.Person = d; }, r => r.DuePerson, (r, n) => r.Ordernum = n, r => r.Ordernum));

        /// <summary>
        /// Adds a rubric row, unless the card already has the rubric.
        /// </summary>
        public Task<IRefRubric> AppendRefRubricAsync(IRubricCl rubric, CancellationToken cancellationToken = default)
        {
            var existing = _docRc.RefRubrics.FirstOrDefault(r => r.DueRubric == rubric.Due);
            if (existing != null)
            {
                return Task.FromResult(existing);
            }

            var row = _dataContext.CreateRefRubric();
            row.IsnRefDoc = _docRc.IsnDoc;
            row.KindDoc = _docRc.KindDoc;
            row.DueRubric = rubric.Due;
            row.RubricCl = rubric;
            row.Ordernum = NextOrdernum(_docRc.RefRubrics.Select(r => r.Ordernum));
            AddRow(_docRc.RefRubrics, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a link of the given link class from the card to the linked card or project (or a
        /// link without a target when linked is null). The transparency is the given one, or the
        /// link class's when none is given; a link without a target is never transparent. Null
        /// when isnCllink names no link class.
        /// </summary>
        public Task<IRefLink> AppendRefLinkAsync(long? isnCllink, IKeyedEntity? linked, long? transparent, long? transparentPare,
            CancellationToken cancellationToken = default)
            => AppendRefLinkAsync(_docRc, isnCllink, linked, transparent, transparentPare, cancellationToken);

        /// <summary>
        /// Adds a send row to an inner addressee (a department). With an enumerator, the row
        /// carries the next instance of the card (original or copy, FlagOriginal and Consists).
        /// </summary>
        public Task<IRefSend> AppendRefSendAsync(IDepartment department, DocRcInstanceEnumerator? enumerator, CancellationToken cancellationToken = default)
        {
            var row = NewRefSend();
            row.DueDep = department.Due;
            row.Department = department;
            var instance = enumerator?.Next();
            if (instance != null)
            {
                row.FlagOriginal = instance.FlagOriginal;
                row.Consists = instance.Consists;
            }

            AddRow(_docRc.RefSends, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a send row to an organization's contact; the addressee person is the contact's
        /// when the contact is a person of the organization.
        /// </summary>
        public Task<IRefSend> AppendRefSendAsync(IContact contact, CancellationToken cancellationToken = default)
        {
            var row = NewRefSend();
            row.IsnContact = contact.IsnContact;
            row.Contact = contact;
            AddRow(_docRc.RefSends, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a send row to a citizen.
        /// </summary>
        public Task<IRefSend> AppendRefSendAsync(ICitizen citizen, CancellationToken cancellationToken = default)
        {
            var row = NewRefSend();
            row.IsnCitizen = citizen.IsnCitizen;
            row.Citizen = citizen;
            AddRow(_docRc.RefSends, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a co-executor (organization) row.
        /// </summary>
        public Task<IRefSoisp> AppendRefSoispAsync(IContact contact, CancellationToken cancellationToken = default)
        {
            var row = _dataContext.CreateRefSoisp();
            row.IsnDocOut = _docRc.IsnDoc;
            row.IsnContact = contact.IsnContact;
            row.Contact = contact;
            row.Ordernum = NextOrdernum(_docRc.RefSoisps.Select(r => r.Ordernum));
            AddRow(_docRc.RefSoisps, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds an author (citizen) row of an appeal.
        /// </summary>
        public Task<IRefLetter> AppendRefLetterAsync(ICitizen citizen, CancellationToken cancellationToken = default)
        {
            var row = _dataContext.CreateRefLetter();
            row.IsnDocInp = _docRc.IsnDoc;
            row.IsnCitizen = citizen.IsnCitizen;
            row.Citizen = citizen;
            row.Ordernum = NextOrdernum(_docRc.RefLetters.Select(r => r.Ordernum));
            AddRow(_docRc.RefLetters, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a correspondent row of the given kind (<see cref="CorrespKind"/>); the order is
        /// counted within the kind.
        /// </summary>
        public Task<IRefCorresp> AppendRefCorrespAsync(IContact contact, long? correspKind, CancellationToken cancellationToken = default)
        {
            var row = _dataContext.CreateRefCorresp();
            row.IsnDocInp = _docRc.IsnDoc;
            row.CorrespKind = correspKind;
            row.IsnContact = contact.IsnContact;
            row.Contact = contact;
            row.Ordernum = NextOrdernum(_docRc.RefCorresps.Where(r => r.CorrespKind == correspKind).Select(r => r.Ordernum));
            AddRow(_docRc.RefCorresps, row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Copies the extra attribute values of a project or card into a new attribute row of the
        /// card: only the attributes of the card's docgroup that are not marked no-copy, only
        /// where the column exists in both tables and the source value is set.
        /// </summary>
        public Task AppendArValuesAsync<T>(T? arValues, CancellationToken cancellationToken = default) where T : class, IKeyedEntity
            => AppendArValuesAsync(_docRc, arValues, cancellationToken);

        /// <summary>
        /// Copies the file rows of a project or card onto the card: a new row per file, in their
        /// order, with the same name, description, contents reference, type, access and security
        /// level. Files of the source that are hidden are not copied.
        /// </summary>
        public async Task CopyRefFilesAsync(IKeyedEntity source, MiddlewareContextBase context, bool withoutTempRc)
        {
            var (isnRefDoc, kindDoc) = source switch
            {
                IPrjRc prj => (prj.IsnPrj, (long?)LinkedDocType.Task),
                IDocRc doc => (doc.IsnDoc, doc.KindDoc),
                _ => throw new InvalidOperationException("The type " + source.GetType().Name + " is not supported."),
            };

            var files = await _dataContext.RefFiles
                .Where(f => f.IsnRefDoc == isnRefDoc && f.KindDoc == kindDoc && (f.IsHidden == null || f.IsHidden == 0))
                .OrderBy(f => f.Ordernum)
                .AsNoTracking()
                .ToListAsync(context.CancellationToken);

            await CopyRefFiles(_docRc, _docRc.DueDocgroup, files, context, withoutTempRc);
        }

        /// <summary>
        /// Adds a journal row to the card: of the given kind, for the addressee department (given,
        /// or by its due) or for the nomenclature case, with the next instance of the card when an
        /// enumerator is given. With skipExisting, a row of the same kind for the same addressee or
        /// case already on the card (stored or added in this save) is kept and nothing is added:
        /// the result is then null.
        /// </summary>
        public async Task<IJournal?> AppendJournalAsync<T>(JournalRecType recType, T? adresat, DocRcInstanceEnumerator? enumerator,
            string? dueAdresat, bool skipExisting, CancellationToken cancellationToken = default) where T : class, IKeyedEntity
        {
            var nomenkl = adresat as INomenklCl;
            var department = adresat as IDepartment;
            var due = department?.Due ?? dueAdresat;

            if (skipExisting)
            {
                var isnDoc = _docRc.IsnDoc;
                var stored = await _dataContext.Journals.AsNoTracking().Where(p => p.IsnDoc == isnDoc && p.RecType == recType).ToListAsync(cancellationToken);
                var added = _dataContext.ChangeTracker.Get<IJournal>(e => e.State == EntityState.Added).Where(p => p.IsnDoc == isnDoc && p.RecType == recType);
                if (stored.Concat(added).Any(p => nomenkl != null ? p.IsnNomenc == nomenkl.IsnLclassif : p.DueAdresat == due))
                {
                    return null;
                }
            }

            var row = _dataContext.CreateJournal();
            row.IsnDoc = _docRc.IsnDoc;
            row.RecType = recType;
            row.DueCorresp = _dataContextHelper.DeloContext?.ViewContext?.CurrentCardDue;
            if (nomenkl != null)
            {
                row.IsnNomenc = nomenkl.IsnLclassif;
            }
            else
            {
                row.DueAdresat = due;
            }

            // Only the kinds whose rows carry a send date and a copy by the journal's rules get
            // them (a notification row has neither).
            if (recType is JournalRecType.Interior or JournalRecType.Registration or JournalRecType.DocumentDestruction)
            {
                var instance = enumerator?.Next();
                if (instance != null && instance.IsOriginal)
                {
                    row.OriginalNum = instance.OriginalNum;
                }

                row.SendDate = await _dbDateTime.UtcNowAsync(cancellationToken);
            }
            _dataContext.SetAddedState(row);
            return row;
        }

        /// <summary>
        /// Adds the journal row of an internal send of the card (one to a department, dated): an
        /// interior row for the send's department on the send's date, from the card the user works
        /// in. A numbered copy (FlagOriginal 0, Consists "N/M") is an exemplar copy named by its
        /// Consists.
        /// </summary>
        public Task<IJournal> AppendJournalAsync(IRefSend send, CancellationToken cancellationToken = default)
        {
            var row = _dataContext.CreateJournal();
            row.IsnDoc = _docRc.IsnDoc;
            row.KindDoc = _docRc.KindDoc;
            row.RecType = JournalRecType.Interior;
            row.DueAdresat = send.DueDep;
            row.DueCorresp = _dataContextHelper.DeloContext?.ViewContext?.CurrentCardDue;
            row.SendDate = send.SendDate;
            // The journal gives an original no number; a numbered copy carries the original's
            // number only when the card lists its originals (Specimen).
            if (send.FlagOriginal == 0 && !string.IsNullOrEmpty(send.Consists)
                && DocRcInstanceEnumerator.TryParseOrigNum(send.Consists.Split('/')[0], out var origNum, true))
            {
                row.OrigFlag = (long)OrigFlagType.ExemplarCopy;
                row.CopyName = send.Consists;
                if (!string.IsNullOrEmpty(_docRc.Specimen))
                {
                    row.OriginalNum = origNum;
                }
            }

            _dataContext.SetAddedState(row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds a forward of the card to the department.
        /// </summary>
        public Task<IForward> AppendForwardAsync(string dueAdresat, CancellationToken cancellationToken = default)
        {
            var row = _dataContext.CreateForward();
            row.IsnDoc = _docRc.IsnDoc;
            row.DueAdresat = dueAdresat;
            row.DueDep = _dataContextHelper.DeloContext?.ViewContext?.CurrentCardDue;
            _dataContext.SetAddedState(row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// Adds the card (department that is a card) to the cards that hold the document, held.
        /// </summary>
        public Task<IRefAccessCard> AppendRefAccessCardAsync(IDepartment card, CancellationToken cancellationToken = default)
        {
            var row = _dataContext.CreateRefAccessCard();
            row.IsnDoc = _docRc.IsnDoc;
            row.KindDoc = _docRc.KindDoc;
            row.Due = card.Due;
            row.Hold = 1;
            _dataContext.SetAddedState(row);
            return Task.FromResult(row);
        }

        /// <summary>
        /// The journal rows that the docgroup's defaults give a new card: a row for each department
        /// of the journal list (JOURNAL_ISN_LIST_W) that the card has none for, marked by the
        /// docgroup's journal marking when there is one.
        /// </summary>
        public async Task ApplyDefaultJournalRulesAsync(CancellationToken cancellationToken = default)
        {
            var docgroup = await _docgroupCachingService.GetDocgroupAsync(_docRc.DueDocgroup, cancellationToken);
            var rules = docgroup.DocDefaultValues;
            var list = rules.JournalIsnListW();
            if (list is null)
            {
                return;
            }

            var parm = rules.JournalParmW();
            var enumerator = parm is null ? null : await _dataContextHelper.CreateDocRcInstanceEnumeratorAsync(_docRc, parm.Value, cancellationToken);
            foreach (var department in await _dataContextHelper.GetDepartmentListItemsAsync(list.Value, cancellationToken: cancellationToken))
            {
                await AppendJournalAsync(JournalRecType.CorrespNotify, department, enumerator, null, true, cancellationToken);
            }
        }

        /// <summary>
        /// The nomenclature case that the docgroup's defaults give a new card (JOURNAL_ISN_NOMENC_W):
        /// set on the card when it has none and the case is open. Its journal row follows the save.
        /// </summary>
        public async Task ApplyDefaultNomenklRulesAsync(CancellationToken cancellationToken = default)
        {
            var docgroup = await _docgroupCachingService.GetDocgroupAsync(_docRc.DueDocgroup, cancellationToken);
            var isnNomenc = docgroup.DocDefaultValues.JournalIsnNomencW();
            if (isnNomenc is null || _docRc.IsnNomenc != null)
            {
                return;
            }

            var nomenkl = await _dataContextHelper.GetEntityByPrimaryKeyAsync<INomenklCl>(isnNomenc.Value, cancellationToken);
            if (nomenkl != null && nomenkl.Closed == 0)
            {
                _docRc.IsnNomenc = nomenkl.IsnLclassif;
            }
        }

        /// <summary>
        /// The card's extra attribute values: created with their defaults (the base logic of the
        /// docgroup's attributes) when the card has none yet.
        /// </summary>
        public async Task<IArRcValue> EnsureArRcValueCreatedWithBaseLogicAsync(CancellationToken cancellationToken = default)
        {
            var isnDoc = _docRc.IsnDoc;
            var arRcValue = _docRc.ArRcValue
                ?? await _dataContext.ArRcValues.FirstOrDefaultAsync(p => p.IsnRc == isnDoc, cancellationToken);
            if (arRcValue != null)
            {
                return arRcValue;
            }

            var docgroup = await _docgroupCachingService.GetDocgroupAsync(_docRc.DueDocgroup, cancellationToken);
            arRcValue = _dataContext.CreateArRcValue();
            arRcValue.IsnRc = isnDoc;
            arRcValue.RcKind = _docRc.KindDoc;
            var helper = await _dataContextHelper.ArValueHelperAsync(arRcValue, docgroup, cancellationToken);
            helper.ApplyBaseLogic();
            _dataContext.SetAddedState(arRcValue);
            return arRcValue;
        }

        private IRefSend NewRefSend()
        {
            var row = _dataContext.CreateRefSend();
            row.IsnRefDoc = _docRc.IsnDoc;
            row.KindDoc = _docRc.KindDoc;
            row.Ordernum = NextOrdernum(_docRc.RefSends.Select(r => r.Ordernum));
            return row;
        }

        private TRow AppendPersonRow<TRow>(ICollection<TRow> rows, TRow row, IDepartment person, Action<TRow, IDepartment> fill,
            Func<TRow, string> duePerson, Action<TRow, long> setOrdernum, Func<TRow, long?> ordernum) where TRow : class, IKeyedEntity
        {
            var existing = rows.FirstOrDefault(r => duePerson(r) == person.Due);
            if (existing != null)
            {
                return existing;
            }

            fill(row, person);
            setOrdernum(row, NextOrdernum(rows.Select(ordernum)));
            AddRow(rows, row);
            return row;
        }

        /// <summary>
        /// The order number after the largest one of the rows, 1 for the first row.
        /// </summary>
        private static long NextOrdernum(IEnumerable<long?> ordernums)
            => (ordernums.Max() ?? 0) + 1;

        private void AddRow<TRow>(ICollection<TRow> rows, TRow row) where TRow : class, IKeyedEntity
        {
            rows.Add(row);
            _dataContext.SetAddedState(row);
        }
}
}

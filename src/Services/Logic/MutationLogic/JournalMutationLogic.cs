/*
 * Validates and completes journal entries attached to a document card while they are saved.
 * Pre-logic captures the entry, its original values and its parent card. CheckRightsAsync then
 * runs three checks, and each one acts only on its own RecType. Post-logic assigns a key from a
 * sequence, fills defaults, and validates fields whose requirement depends on RecType and
 * OrigFlag. Reverse logic refreshes the owner data once per parent card and then saves that card.
 * The two fields set in pre-logic are read by every later step, so pre-logic has to run first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Логика обработки журнала документооборота.
    /// </summary>
    public class JournalMutationLogic : BasePrjDocMutationLogic
    {
        /// <summary>
        /// The entry being saved. It is assigned in ApplyPreLogicAsync, and the rights checks and
        /// post-logic read it afterwards.
        /// </summary>
        private IJournal _journal;

        /// <summary>
        /// The entry's values before this save. Checks use them to compare against the previous
        /// correspondent, nomenclature and addressee instead of the new ones.
        /// </summary>
        private IJournal _originalJournal;

        public JournalMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            _journal = (IJournal)entityEntry.Entity;

            _originalJournal = DataContextHelper.GetOriginalEntity<IJournal>(_journal);

            // Loads the parent document card from the journal's DocRc reference before any check
            // or validation needs it.
            await InitDocRcFromReferenceAsync(nameof(IJournal.DocRc), _journal, cancellationToken);

            // Only new entries receive a default type. The ??= operator leaves a RecType sent by
            // the caller untouched.
            if (entityEntry.State == EntityState.Added)
            {
                _journal.RecType ??= JournalRecType.SendJrn; //ставим дефолтную запись "внешняя отправка" т.к. она будет переустановлена в зависимости от DueCorresp
            }
        }

        /// <summary>
        /// Applies only to Interior entries. Adding one requires the journal right on the parent
        /// card. An edit needs that right plus a matching original correspondent card, unless only
        /// OwnerFlag changed or it is a print-register edit touching just ReestrNum and ReestrDate.
        /// A deletion is held to the same edit rule.
        /// </summary>
        private async Task VerifyJournalRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (_journal.RecType != JournalRecType.Interior) return;

            // Edits that change OwnerFlag alone are exempt from the checks below.
            bool isOwnerFlagOnlyChange = entityEntry.State == EntityState.Modified &&
                                         entityEntry.OnlyFieldsChanged(nameof(IJournal.OwnerFlag));

            if (entityEntry.State == EntityState.Added)
            {
                if (!await OriginalDocRcSecurityService.CanJournalAsync(cancellationToken))
                    throw Helpers.ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.RemarkDoc);
            }
            else
            {
                if (entityEntry.State != EntityState.Unchanged && !isOwnerFlagOnlyChange)
                {
                    // A print-register save setting only ReestrNum and ReestrDate skips the
                    // checks. If it also changes, for example, SendDate, the checks run.
                    if (!Context.ContainsKey<CustomArgumentPrintReestr2Journal>() ||
                        entityEntry.AnyFieldsChangedExceptOf(nameof(IJournal.ReestrNum), nameof(IJournal.ReestrDate)))
                    {
                        if (!await OriginalDocRcSecurityService.CanJournalAsync(cancellationToken))
                            throw Helpers.ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.RemarkDoc);

                        // The original DueCorresp is compared, not the new one. Rewriting
                        // DueCorresp to the current card therefore does not pass this check.
                        if (_originalJournal.DueCorresp !=
                            DeloContext.ViewContext.CurrentCardDue)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>(nameof(
                                SystemErrors.JOURNAL_INVALID_DEP_DUE));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to Registration entries. The nomenclature must be set and must exist, and
        /// both failures throw InvalidOperationException. These two checks run before the
        /// OwnerFlag-only early return, so they apply even to that kind of edit.
        /// </summary>
        private async Task VerifyJournalWDeloRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (_journal.RecType != JournalRecType.Registration) return;

            if (_journal.IsnNomenc == null || _journal.IsnNomenc == 0)
                throw new InvalidOperationException(SystemErrors.JOURNAL_NOMENKL_NULL);

            var nomenkl = await DataContextHelper.GetEntityFromReferenceAsync<IJournal, INomenklCl>(_journal, p => p.NomenklCl, cancellationToken);

            if (nomenkl == null)
                throw new InvalidOperationException(SystemErrors.JOURNAL_NOMENKL_NOT_FOUND);

            // opisDel is true when the CustomArgumentJournalOpisDel argument is present and the
            // entry is deleted or modified only in VolNum, VolStr or StrDoc. In that case the
            // parent card edit check is skipped, and the Deposit right can stand in for WDelo.
            bool opisDel = Context.ContainsKey<CustomArgumentJournalOpisDel>()
                           && (entityEntry.State == EntityState.Deleted || (entityEntry.State == EntityState.Modified
                           && !entityEntry.AnyFieldsChangedExceptOf(nameof(IJournal.VolNum), nameof(IJournal.VolStr), nameof(IJournal.StrDoc))));

            if (entityEntry.State == EntityState.Modified && entityEntry.OnlyFieldsChanged(nameof(IJournal.OwnerFlag)))
                return;

            if (opisDel == false && !await OriginalDocRcSecurityService.CanEditAsync(CardRightDelo.WDelo, DeloContext.ViewContext.CurrentCardDue, cancellationToken))
            {
                throw Helpers.ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.WDelo);
            }

            Department nomKindComp = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(nomenkl.Due, cancellationToken);

            // The user needs WDelo on the nomenclature's card. Example: a user with only Deposit
            // on that card passes when opisDel is true and fails otherwise.
            if (!User.HasCardRight(CardRightDelo.WDelo, nomKindComp.Dep.DepartmentDue) && (opisDel == false || !User.HasCardRight(CardRightDelo.Deposit, nomKindComp.Dep.DepartmentDue)))
            {
                throw BusinessErrorLoc<BusinessLogicException>("NO_CARD_RIGHT_FOR_CARD", CardRightNames.WDelo, nomKindComp.Dep.CardName);
            }

            // When the nomenclature changes from a previous value, the same right is also required
            // on the previous nomenclature's card. An entry cannot be moved out of a card the user
            // may not write to.
            if (entityEntry.AnyFieldsChanged(nameof(IJournal.IsnNomenc)) && _originalJournal.IsnNomenc.HasValue)
            {
                var originalJournalNomenkl = await DataContextHelper.GetEntityByPrimaryKeyAsync<INomenklCl>(_originalJournal.IsnNomenc, cancellationToken);

                Department originalJournalNomenclComp =
                    await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(originalJournalNomenkl.Due, cancellationToken);

                if (!User.HasCardRight(CardRightDelo.WDelo, originalJournalNomenclComp.Dep.DepartmentDue) &&
                    (opisDel == false || !User.HasCardRight(CardRightDelo.Deposit, originalJournalNomenclComp.Dep.DepartmentDue)))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("NO_CARD_RIGHT_FOR_CARD", CardRightNames.WDelo, originalJournalNomenclComp.Dep.CardName);
                }
            }
        }

        /// <summary>
        /// Applies only to DocumentDestruction entries. The user needs WDelo on the addressee's
        /// card. If DueAdresat changed from a non-empty value, WDelo is also required on the
        /// previous addressee's card.
        /// </summary>
        private async Task VerifyJournalDocumentDestructionRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (_journal.RecType != JournalRecType.DocumentDestruction) return;

            Department carteSendDepartment =
                await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(_journal.DueAdresat, cancellationToken);

            // An addressee that cannot be resolved is treated as a data error, so it throws
            // InvalidOperationException rather than a business error.
            if (carteSendDepartment == null)
                throw new InvalidOperationException(SystemErrors.JOURNAL_ADRESAT_NOT_FOUND);

            if (!User.HasCardRight(CardRightDelo.WDelo, carteSendDepartment.Dep.DepartmentDue))
                throw BusinessErrorLoc<BusinessLogicException>("NO_CARD_RIGHT_FOR_CARD", CardRightNames.WDelo, carteSendDepartment.Dep.CardName);

            if (entityEntry.AnyFieldsChanged(nameof(IJournal.DueAdresat)) && !string.IsNullOrEmpty(_originalJournal.DueAdresat))
            {
                Department originalCarteSendDepartment =
                    await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(_originalJournal.DueAdresat,
                        cancellationToken);

                if (!User.HasCardRight(CardRightDelo.WDelo, originalCarteSendDepartment.Dep.DepartmentDue))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("NO_CARD_RIGHT_FOR_CARD", CardRightNames.WDelo,
                        originalCarteSendDepartment.Dep.CardName);
                }
            }
        }

        /// <summary>
        /// No journal rights are checked while the parent card is being added or the context is in
        /// registration save mode. Because each check returns early for other types, at most one of
        /// the three acts. Entries of any other type, such as SendJrn, get no journal-specific
        /// check here.
        /// </summary>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
                return;

            await VerifyJournalRightsAsync(entityEntry, cancellationToken);
            await VerifyJournalWDeloRightsAsync(entityEntry, cancellationToken);
            await VerifyJournalDocumentDestructionRightsAsync(entityEntry, cancellationToken);
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // New entries take their key from the seq_journal sequence.
                _journal.IsnJournal = await DataContextHelper.GetSeqAsync("seq_journal", cancellationToken);
            }

            if ((entityEntry.State == EntityState.Added) || (entityEntry.State == EntityState.Modified))
            {
                ValidateChildKindDoc(entityEntry, nameof(IJournal.KindDoc), DocRc.KindDoc);   //валидация так же выполняется при смене родительского DocRc.KindDoc

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IJournal, JournalRecType?>(_journal.RecType, nameof(IJournal.RecType));
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(entityEntry, nameof(IJournal.RecType));

                // A new entry without a correspondent is assigned the current card. DueCorresp is
                // then required in every case.
                if (entityEntry.State == EntityState.Added && string.IsNullOrEmpty(_journal.DueCorresp))
                {
                    _journal.DueCorresp = DeloContext.ViewContext.CurrentCardDue;
                }

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IJournal, string>(_journal.DueCorresp, nameof(IJournal.DueCorresp));

                var department = await DataContextHelper.GetEntityFromReferenceAsync<IJournal, IDepartment>(_journal, p => p.CorrespDepartment, cancellationToken);

                // The correspondent department must be a card, meaning its CardFlag is non-zero.
                if (department.CardFlag == 0)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.DEPARTMENT_NOT_FLAG,
                        Resources.Journal_CorrespDepartment_name, Resources.Journal_name));
                }

                // The requirement on IsnNomenc is tied to RecType being Registration.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IJournal, long?, JournalRecType?>(_journal.IsnNomenc, nameof(IJournal.IsnNomenc),
                    true, false,
                    _journal.RecType, JournalRecType.Registration);

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IJournal, string>(_journal.DueAdresat, nameof(IJournal.DueAdresat));

                // For Registration and DocumentDestruction entries, the addressee must be a
                // department and not a node, meaning IsNode is not 1.
                if (_journal.RecType == JournalRecType.Registration || _journal.RecType == JournalRecType.DocumentDestruction)
                {
                    var isNode = await DataContextHelper.GetEntityFromReferenceAsync<IJournal, IDepartment>(_journal, p => p.AdresatDepartment, cancellationToken);

                    if (isNode.IsNode == 1)
                    {
                        throw new InvalidOperationException(string.Format(SystemErrors.DEPARTMENT_NOT_DEPARTMENT,
                            Resources.Journal_AdresatDepartment_name, Resources.Journal_name));
                    }
                }

                if (entityEntry.State == EntityState.Added)
                {
                    // New entries without a cabinet default to the current cabinet.
                    if (!_journal.IsnCabinet.HasValue)
                    {
                        _journal.IsnCabinet = DeloContext.ViewContext.CurrentCabIsn;
                    }
                }

                // Only edits that change DueCorresp or the cabinet are checked, and a missing or
                // zero cabinet is skipped. Example: if the cabinet belongs to card A while
                // DueCorresp is B, the save fails with COLUMN_NOT_MATCH_COLUMN.
                if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(IJournal.DueCorresp), nameof(IJournal.IsnCabinet)))
                {
                    if (_journal.IsnCabinet.HasValue && _journal.IsnCabinet != 0)
                    {
                        var cabinet = await DataContextHelper.GetEntityByPrimaryKeyAsync<ICabinet>(_journal.IsnCabinet, cancellationToken);

                        var cabinetDepartment = await DataContextHelper.GetDepartmentAsync(cabinet.Due, cancellationToken);

                        if (cabinetDepartment.Dep.DepartmentDue != _journal.DueCorresp)
                        {
                            throw Helpers.ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_NOT_MATCH_COLUMN",
                                Resources.Journal_IsnCabinet_name, Resources.Journal_name, Resources.Journal_DueCorresp_name);
                        }
                    }
                }

                // The requirement on SendDate is tied to the Interior, Registration and
                // DocumentDestruction types.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IJournal, DateTime?, JournalRecType?>(_journal.SendDate, nameof(IJournal.SendDate), true, true,
                    _journal.RecType, JournalRecType.Interior,
                    JournalRecType.Registration,
                    JournalRecType.DocumentDestruction);

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IJournal, long?, JournalRecType?>(_journal.OrigFlag, nameof(IJournal.OrigFlag),
                    false, false,
                    _journal.RecType, JournalRecType.Interior, JournalRecType.Registration, JournalRecType.DocumentDestruction);

                if (entityEntry.State == EntityState.Added)
                {
                    if (_journal.OriginalNum == null)
                        _journal.OriginalNum = 0; //по-умолчанию
                }

                // These are the OrigFlag values for which OriginalNum is validated. AnnotatedCopy
                // is always included, and ExemplarCopy is added only when the parent card has a
                // Specimen. Example: with an empty Specimen, only AnnotatedCopy counts.
                long?[] hasShopecimen = string.IsNullOrEmpty(DocRc.Specimen)
                    ? new long?[] { (long)OrigFlagType.AnnotatedCopy }
                    : new long?[] { (long)OrigFlagType.AnnotatedCopy, (long)OrigFlagType.ExemplarCopy };

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IJournal, long?, long?>(_journal.OriginalNum, nameof(IJournal.OriginalNum),
                    true, false,
                    _journal.OrigFlag, hasShopecimen);

                // The requirement on CopyName is tied to OrigFlag being ExemplarCopy.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IJournal, string, long?>(_journal.CopyName, nameof(IJournal.CopyName),
                    true, true,
                    _journal.OrigFlag, (long)OrigFlagType.ExemplarCopy);
            }
        }

        /// <summary>
        /// Runs at most once per parent card within one context. The first call updates the owner
        /// data for the card's IsnDoc and records ReversePassed, and later calls see that state and
        /// return. Example: saving three entries of one card performs one update.
        /// </summary>
        private async Task UpdJournalOwnerAsync(CancellationToken cancellationToken = default)
        {
            if (DeloContext.GetLogicState("JournalMutationLogic_UpdJournalOwnerAsync", DocRc) != default)
            {
                return;
            }

            await DataContextHelper.UpdJournalOwnerAsync(DocRc.IsnDoc.Value, cancellationToken);

            DeloContext.SetLogicState("JournalMutationLogic_UpdJournalOwnerAsync", DocRc,
                LogicState.ReversePassed);
        }

        /// <summary>
        /// The owner data is refreshed before the parent card is saved.
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            await UpdJournalOwnerAsync(cancellationToken);
            await RcSaveAsync(cancellationToken);
        }
    }
}

/*
 * Holds shared checks and save steps for mutations of project cards (IPrjRc), document cards
 * (IDocRc) and resolutions (IResolution). A derived logic first calls one of the Init methods,
 * which loads the main card and fills the shared fields: the entity, its original copy, its
 * tracked state and its security services. The later checks and reverse-save steps read those
 * fields. Most steps run once per card within an operation: they read a DeloContext logic state
 * under a string key and the card, return early unless it is None, and record StraightPassed or
 * ReversePassed when they finish. Custom arguments in Context turn steps off or carry state
 * between calls.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Базовый класс для мутаций документов и проектов
    /// </summary>
    public abstract class BasePrjDocMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// In this code it is assigned only by InitResolutionRefsAsync, from
        /// SysParmsCachingService.
        /// </summary>
        protected SysParms SysParms;
        /// <summary>
        /// Holds the result of ArValueHelperService.DetachIfNoChanges from the last
        /// ApplyArPrjDocLogicAsync call that reached the detach branch.
        /// </summary>
        protected bool ArDetached;

        /// <summary>
        /// Passes both arguments straight to BaseMutationLogic; all card fields stay unset until an
        /// Init method runs.
        /// </summary>
        public BasePrjDocMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        #region PrjRc

        /// <summary>
        /// InitPrjRcRefs fills PrjRc and PrjRcState. OriginalPrjRc is only assigned for a project
        /// that is not Added, or lazily by CheckPrjStage.
        /// </summary>
        protected IPrjRc? PrjRc;
        protected IPrjRc? OriginalPrjRc;
        protected EntityState PrjRcState;

        /// <summary>
        /// Провести логику, связанную с признаком ДСП/КД
        /// </summary>
        /// <param name="entityEntry">Сущность</param>
        /// <param name="docgroup">группа доступа</param>
        /// <param name="cancellationToken"></param>
        protected async Task ApplyArPrjDocLogicAsync(EntityEntry entityEntry, Docgroup docgroup,
            CancellationToken cancellationToken = default)
        {
            // A deleted entity needs no access-group value logic, so it is left untouched.
            if (entityEntry.State == EntityState.Deleted)
                return;
            var arValueHelper =
                await DataContextHelper.ArValueHelperAsync((IKeyedEntity)entityEntry.Entity, docgroup,
                    cancellationToken);
            // A modified project whose DueDocgroup differs from its original gets the base logic
            // reapplied. In every other case only the mandatory check runs. If no project was
            // initialized, PrjRcState keeps its default Detached, so the else branch runs and
            // PrjRc is never dereferenced.
            if (PrjRcState == EntityState.Modified && PrjRc!.DueDocgroup != OriginalPrjRc!.DueDocgroup)
                arValueHelper.ApplyBaseLogic(false);
            else
                arValueHelper.CheckArMandatory(true);
            // The list checked depends on the entity: an IArRubricValue entity is detached when
            // docgroup has no ArRubricDocgroups, and any other entity when it has no ArDocgroups.
            // The entity is detached only if it has no changes.
            if (entityEntry.Entity is IArRubricValue
                    ? docgroup.ArRubricDocgroups.Count == 0
                    : docgroup.ArDocgroups.Count == 0)
                ArDetached = ArValueHelperService.DetachIfNoChanges(entityEntry);
        }

        /// <summary>
        /// Проверить, является ли сущность присоединённой в текущем контексте во время проведения операции добавления/обновления
        /// </summary>
        /// <param name="entityEntry">Сущность</param>
        /// <param name="columnName">Свойство</param>
        /// <param name="kindDoc">endswith Kind doc</param>
        protected static void ValidateChildKindDoc(EntityEntry entityEntry, string columnName, long? kindDoc)
        {
            // Only added or modified entries are validated; deleted and unchanged ones pass.
            if (!entityEntry.State.IsAddOrUpdate())
                return;
            // The resource prefix is the main interface name without its first character; for
            // example, an interface named IPrjExec gives the prefix PrjExec. The prefix is used to
            // localize the column and entity names in the error text.
            var entity = (IKeyedEntity)entityEntry.Entity;
            var intName = entity.GetDataContextMainInterface().Name;
            var resName = intName[1..];
            // Null and 0 both count as empty. A new entity gets kindDoc written into the column
            // and passes. An existing entity with an empty column fails with COLUMN_NOT_FILLED.
            if (entity[columnName] == null || (long?)entity[columnName] == 0)
            {
                if (entityEntry.State == EntityState.Added)
                {
                    entity[columnName] = kindDoc;
                    return;
                }

                throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_NOT_FILLED,
                    ResourceHelper<ResourceManagerWrapperDelo>.GetResource(resName, columnName, "_name"),
                    ResourceHelper<ResourceManagerWrapperDelo>.GetResource(resName, null, "_name")));
            }

            // A filled column must equal kindDoc exactly. For example, a value of 2 with kindDoc 3
            // raises COLUMN_INVALID, and so does any nonzero value when kindDoc is null.
            if ((long?)entity[columnName] != kindDoc)
                throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_INVALID,
                    ResourceHelper<ResourceManagerWrapperDelo>.GetResource(resName, columnName, "_name"),
                    ResourceHelper<ResourceManagerWrapperDelo>.GetResource(resName, null, "_name")));
        }

        /// <summary>
        /// Проверить проставление подписей при проведении проекта
        /// </summary>
        /// <param name="prjRc"></param>
        /// <param name="cancellationToken"></param>
        protected async Task CheckPrjSignsAsync(IPrjRc prjRc, CancellationToken cancellationToken = default)
        {
            // The stage is read from the original entity, so the decision rests on the stage
            // before the current changes.
            var originalPrjRc = DataContextHelper.GetOriginalEntity<IPrjRc>(prjRc);
            // An original stage of 9 fails at once with TASK_124, before any other check.
            if (originalPrjRc.PrjStage == 9)
                throw BusinessErrorLoc<BusinessLogicException>("TASK_124");

            var throwEx = false;
            // An original stage below 5 fails unless the internal register-from-project argument
            // is present; an original stage of 6 fails in every case. For example, stage 3 without
            // that argument sets throwEx.
            if (originalPrjRc.PrjStage < 5 && !Context.ContainsKey<CustomArgumentRegisterDocFromPrjInternal>())
                throwEx = true;
            else if (originalPrjRc.PrjStage == 6)
                throwEx = true;

            if (!throwEx)
            {
                // Counts the essential signatures that are not being deleted. The check fails if
                // any of them has a sign type other than Simple. For example, 3 essential
                // signatures with 2 Simple gives 3 > 2, which fails. With no essential signatures,
                // 0 > 0 passes.
                var prjVisaSigns = (await DataContextHelper.GetCollectionAsync(prjRc, (IPrjRc p) => p.PrjVisaSigns,
                        cancellationToken: cancellationToken))
                    .Where(p => DataContext.Entry(p).State != EntityState.Deleted &&
                                p.Kind == VisaSignKind.EssentialSign);
                if (prjVisaSigns.Count() > prjVisaSigns.Count(p => p.SignType == VisaSignSignType.Simple))
                    throwEx = true;
            }

            if (!throwEx)
                return;
            BusinessLogicException exception;
            // The message depends on the current stage and context: stage 9 or the public
            // register-from-project argument gives TASK_113. Otherwise TASK_111 is raised with the
            // project number and its date formatted as dd.MM.yyyy.
            if (prjRc.PrjStage == 9 ||
                Context.ContainsKey<CustomArgumentRegisterDocFromPrj>())
                exception = BusinessErrorLoc<BusinessLogicException>("TASK_113");
            else
                exception = BusinessErrorLoc<BusinessLogicException>("TASK_111", prjRc.FreeNum, prjRc.PrjDate.ToString("dd.MM.yyyy"));
            throw exception;
        }

        /// <summary>
        /// Проверить право на регистрацию документа из проекта
        /// </summary>
        /// <param name="prjRc"></param>
        /// <param name="cancellationToken"></param>
        protected async Task CheckRegisterDocFromPrjRightsAsync(IPrjRc prjRc, CancellationToken cancellationToken = default)
        {
            // A user who cannot read the project is refused with OTHER_76. The only exception is
            // stage 7 or 8, where CanRegisterNotFigurantAsync returning true lets the call
            // continue.
            var prjRcSecurityService = DataContextHelper.PrjRcSecurity(prjRc);
            if (!await prjRcSecurityService.CanReadAsync(cancellationToken))
            {
                var throwEx = true;
                if (prjRc.PrjStage == 7 ||
                    prjRc.PrjStage == 8)
                    throwEx = !await prjRcSecurityService.CanRegisterNotFigurantAsync(cancellationToken);
                if (throwEx)
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
            }

            // Passing the read check is not enough on its own: the user also needs the RegDoc card
            // right for the current card and the project's DueDocgroup.
            if (!User.HasCardRight(CardRightDelo.RegDoc, DeloContext.ViewContext.CurrentCardDue, prjRc.DueDocgroup))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                    CardRightNames.RegDoc);
        }

        /// <summary>
        /// Сервис безопасности для основной записи
        /// </summary>
        protected PrjRcSecurityService PrjRcSecurityService { get; set; }
        
        /// <summary>
        /// Сервис безопасности, но для оригинала основной записи
        /// </summary>
        protected PrjRcSecurityService OriginalPrjRcSecurityService { get; set; }

        /// <summary>
        /// Найти основную карточку по её ключу и проинициализировать свойства
        /// </summary>
        /// <param name="key">Ключ основной карточки</param>
        /// <param name="cancellationToken"></param>
        protected async Task InitPrjRcByPrimaryKeyAsync(long? key, CancellationToken cancellationToken = default)
        {
            // Loads the project by key, then fills the state, security service and original fields
            // from it.
            PrjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(key, cancellationToken);
            InitPrjRcRefs();
        }

        /// <summary>
        /// Найти основную карточку по колонке и связанному c ней объекту и проинициализировать свойства
        /// </summary>
        /// <param name="columnName">Свойство, содержащее ссылку на основную карточку</param>
        /// <param name="entity">Сущность, содержащая ссылку на основную карточку</param>
        /// <param name="cancellationToken"></param>
        protected async Task InitPrjRcFromReferenceAsync(string columnName, IKeyedEntity entity, CancellationToken cancellationToken = default)
        {
            // Same as loading by key, but the project is reached through the reference held in
            // columnName of entity.
            PrjRc = await DataContextHelper.GetEntityFromReferenceAsync<IPrjRc>(columnName, entity, cancellationToken);
            InitPrjRcRefs();
        }

        /// <summary>
        /// Инициализировать свойства основной карточки и её оригинала
        /// </summary>
        protected void InitPrjRcRefs()
        {
            // The state comes straight from DataContext.Entry, unlike InitDocRcRefs, which asks
            // Context.GetEntityState.
            PrjRcState = DataContext.Entry(PrjRc!).State;
            PrjRcSecurityService = DataContextHelper.PrjRcSecurity(PrjRc!);
            // A newly added project has no original, so the original security service shares the
            // current one, and OriginalPrjRc is not assigned in that branch.
            if (PrjRcState != EntityState.Added)
            {
                OriginalPrjRc = DataContextHelper.GetOriginalEntity<IPrjRc>(PrjRc!);
                OriginalPrjRcSecurityService = DataContextHelper.PrjRcSecurity(OriginalPrjRc);
            }
            else
            {
                OriginalPrjRcSecurityService = PrjRcSecurityService;
            }
        }

        /// <summary>
        /// Перевести проект в обратное состояние
        /// </summary>
        /// <param name="cancellationToken"></param>
        protected async Task PrjSaveAsync(CancellationToken cancellationToken = default)
        {
            // The project save is skipped when any of these holds: no project is loaded, child
            // lists are being deleted, the project is being deleted, it already ran for this
            // project, skip logic is requested, or CurrentFlag is 0.
            if (PrjRc == null ||
                Context.ContainsKey<CustomArgumentDeleteChildLists>() ||
                PrjRcState == EntityState.Deleted || DeloContext.GetLogicState("BasePrjDocMutationLogic_PrjSave", PrjRc) != LogicState.None || Context.ContainsKey<CustomArgumentPrjDocSkipLogic>() ||
                PrjRc.CurrentFlag == 0)
                return;
            // A register-document result that already carries IsnDoc means the document has been
            // registered, so the project save is not run.
            var registerDocResult = Context.GetRegisterDocResult();
            if (registerDocResult is { IsnDoc: not null })
                return;
            // Saves the project by IsnPrj, then marks ReversePassed so later entries of the same
            // project do not save it again.
            await DataContextHelper.PrjSaveAsync(PrjRc.IsnPrj!.Value, cancellationToken);
            DeloContext.SetLogicState("BasePrjDocMutationLogic_PrjSave", PrjRc, LogicState.ReversePassed);
        }

        /// <summary>
        /// Проверка, что есть изменения полей или списков, не связанных с элементами по папке, версиями и если <see cref="IPrjRc"/> удаляется
        /// </summary>
        /// <param name="entityEntry"></param>
        protected static bool HasChangesExceptFolderFlagsAndVersionList(EntityEntry entityEntry)
        {
            // Returns false for changes that must not count as edits to a closed project: an
            // IPrjExec change touching only FolderFlag, an IPrjVisaSign change touching only
            // ReserveFolderFlag, or deletion of a project whose CurrentFlag is 0. For example, an
            // executor row with FolderFlag and Note both changed returns true.
            if (entityEntry.Entity is IPrjExec && entityEntry.State == EntityState.Modified &&
                entityEntry.AnyFieldsChanged("FolderFlag") && !entityEntry.AnyFieldsChangedExceptOf("FolderFlag"))
                return false;
            if (entityEntry.Entity is IPrjVisaSign && entityEntry.State == EntityState.Modified &&
                entityEntry.AnyFieldsChanged("ReserveFolderFlag") &&
                !entityEntry.AnyFieldsChangedExceptOf("ReserveFolderFlag"))
                return false;
            if (entityEntry.Entity is IPrjRc {CurrentFlag: 0} && entityEntry.State == EntityState.Deleted)
                return false;

            return true;
        }

        /// <summary>
        /// Builds the OTHER_49 error with the project number and date but does not throw it;
        /// CheckPrjRcCurrentFlag throws the returned value. Derived classes can override it to give
        /// a different error.
        /// </summary>
        protected virtual Exception ThrowOnNotCurrent()
        {
            return BusinessErrorLoc<BusinessLogicException>("OTHER_49", PrjRc!.FreeNum,
                PrjRc!.PrjDate.ToString("dd.MM.yyyy"));
        }

        /// <summary>
        /// Проверить статус проекта
        /// </summary>
        protected virtual void CheckPrjRcCurrentFlag()
        {
            // Without an initialized project there is nothing to check.
            if (PrjRc == null) return;

            // CurrentFlag 1 passes.
            if (PrjRc.CurrentFlag is 1)
                return;
            // The current draft that gives its flag to a new version of its batch is exempt.
            if (OriginalPrjRc != null && OriginalPrjRc.CurrentFlag is 1 && PrjRc.CurrentFlag is 0)
                return;
            // Deleting child lists and deleting a citizen bypass the current-flag rule.
            if (Context.ContainsKey<CustomArgumentDeleteChildLists>())
                return;
            if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
                return;
            // A project that is itself being deleted is not checked.
            if (PrjRcState is EntityState.Deleted)
                return;
            // Only CurrentFlag 0 is rejected; a value other than 0 and 1 falls through without
            // error.
            if (PrjRc.CurrentFlag is 0)
                throw ThrowOnNotCurrent();
        }

        /// <summary>
        /// Проверить статус проекта
        /// </summary>
        protected void CheckPrjStage(EntityEntry entityEntry)
        {
            // The guards below skip the stage check in these cases: no project is loaded, an
            // internal project return is running, child lists or a citizen are being deleted, the
            // project itself is added or deleted, or skip logic is requested.
            if (PrjRc == null)
                return;

            if (Context.ContainsKey<CustomArgumentReturnPrjRcInner>())
                return;
            if (Context.ContainsKey<CustomArgumentDeleteChildLists>())
                return;
            if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
                return;
            if (PrjRcState.IsAddOrDelete())
                return;
            if (Context.ContainsKey<CustomArgumentPrjDocSkipLogic>())
                return;
            var logicName = "BasePrjDocMutationLogic_CheckPrjStage";
            // Once one entry of a project passes, the later entries of the same project skip the
            // check in this operation.
            if (DeloContext.GetLogicState(logicName, PrjRc) != LogicState.None)
                return;

            // Fills the original lazily when the Init methods did not set it.
            OriginalPrjRc ??= DataContextHelper.GetOriginalEntity<IPrjRc>(PrjRc);

            // An original stage of 9 forbids real changes. A project whose new stage is 5 gets
            // TASK_112, and any other new stage gets OTHER_72.
            if (OriginalPrjRc.PrjStage == 9 && HasChangesExceptFolderFlagsAndVersionList(entityEntry))
            {
                if (PrjRc.PrjStage == 5)
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_112", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_72", PrjRc.FreeNum,
                    PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // A project that was in stage 7 or 8 and stays in 7 or 8 is also locked against real
            // changes. A move out of those stages is not blocked here.
            if ((PrjRc.PrjStage is 7 or 8) &&
                (OriginalPrjRc.PrjStage is 7 or 8))
            {
                if (HasChangesExceptFolderFlagsAndVersionList(entityEntry))
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_72", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // Reached only when no exception was thrown.
            DeloContext.SetLogicState(logicName, PrjRc, LogicState.StraightPassed);
        }

        /// <summary>
        /// Проверить обязательность заполнения индивидуального набора полей проекта
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="rule">Правило</param>
        /// <param name="cancellationToken"></param>
        protected async Task ValidatePrjMandatoryRulesAsync(EntityEntry entityEntry, string rule, CancellationToken cancellationToken = default)
        {
            // The key includes the rule, so each rule is validated at most once per project in an
            // operation.
            var key = "BasePrjDocMutationLogic_ValidatePrjMandatoryRulesAsync_" + rule;
            if (DeloContext.GetLogicState(key, PrjRc) != LogicState.None)
                return;
            if (Context.ContainsKey<CustomArgumentDeleteChildLists>())
                return;
            // Validation runs only when a child entry is deleted from a project that is neither
            // added nor deleted. Rules named in CustomArgumentSkipMandatoryRules are removed
            // case-insensitively. For example, rule "Files" with skip list ["files"] passes an
            // empty sequence.
            if (!PrjRcState.IsAddOrDelete() && entityEntry.State == EntityState.Deleted)
            {
                var prjRcHelperService = DataContextHelper.PrjRcHelper(PrjRc!);
                var arr = new List<string> { rule };
                var skipped = Array.Empty<string>();
                if (Context.TryGetValue<CustomArgumentSkipMandatoryRules>(out var args))
                    skipped = args.rulesToSkip;
                await prjRcHelperService.ValidateMandatoryRulesAsync(arr.Except(skipped, StringComparer.OrdinalIgnoreCase), cancellationToken);
            }

            // The state is recorded even when no validation ran, so it also covers the later
            // entries of the same project.
            DeloContext.SetLogicState(key, PrjRc, LogicState.StraightPassed);
        }

        #endregion

        #region DocRc

        /// <summary>
        /// Сервис безопасности для документа
        /// </summary>
        protected DocRcSecurityService DocRcSecurityService { get; set; }
        
        /// <summary>
        /// Сервис безопасности, но для оригинала документа
        /// </summary>
        protected DocRcSecurityService OriginalDocRcSecurityService { get; set; }

        /// <summary>
        /// InitDocRcRefs fills these fields, and InitResolutionRefsAsync also overwrites DocRc and
        /// DocRcState with the resolution's document.
        /// </summary>
        protected IDocRc? DocRc;
        protected IDocRc? OriginalDocRc;
        protected EntityState DocRcState;

        /// <summary>
        /// Найти документ по его ключу и проинициализировать свойства, относящиеся к документу
        /// </summary>
        /// <param name="key">Ключ документа</param>
        /// <param name="cancellationToken"></param>
        protected async Task InitDocRcByPrimaryKeyAsync(long? key, CancellationToken cancellationToken = default)
        {
            // Loads the document by key and then fills its state, security service and original.
            DocRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(key, cancellationToken);
            InitDocRcRefs();
        }

        /// <summary>
        /// Найти документ по колонке и связанному c ним объекту и проинициализировать свойства, относящиеся к документу
        /// </summary>
        /// <param name="columnName">Свойство, содержащее ссылку на документ</param>
        /// <param name="entity">Сущность, содержащая ссылку на документ</param>
        /// <param name="cancellationToken"></param>
        protected async Task InitDocRcFromReferenceAsync(string columnName, IKeyedEntity entity, CancellationToken cancellationToken = default)
        {
            // Same as loading by key, but the document is reached through the reference in
            // columnName of entity.
            DocRc = await DataContextHelper.GetEntityFromReferenceAsync<IDocRc>(columnName, entity, cancellationToken);
            InitDocRcRefs();
        }

        /// <summary>
        /// Инициализировать свойства документа и его оригинала
        /// </summary>
        protected void InitDocRcRefs()
        {
            // The state is taken from Context.GetEntityState rather than from DataContext.Entry.
            DocRcState = Context.GetEntityState(DocRc!);
            DocRcSecurityService = DataContextHelper.DocRcSecurity(DocRc!);
            // A new document has no original, so the original security service shares the current
            // one and OriginalDocRc is not assigned here.
            if (DocRcState != EntityState.Added)
            {
                OriginalDocRc = DataContextHelper.GetOriginalEntity<IDocRc>(DocRc!);
                OriginalDocRcSecurityService = DataContextHelper.DocRcSecurity(OriginalDocRc);
            }
            else
            {
                OriginalDocRcSecurityService = DocRcSecurityService;
            }
        }

        /// <summary>
        /// Проверить обязательность заполнения индивидуального набора полей документа
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="rule">Правило</param>
        /// <param name="cancellationToken"></param>
        protected async Task ValidateDocMandatoryRulesAsync(EntityEntry entityEntry, string rule, CancellationToken cancellationToken = default)
        {
            // The key includes the rule, so each rule is checked at most once per document.
            var key = "BasePrjDocMutationLogic_ValidateDocMandatoryRulesAsync_" + rule;
            if (Context.ContainsKey<CustomArgumentDeleteChildLists>())
                return;
            if (DeloContext.GetLogicState(key, DocRc) != LogicState.None)
                return;
            // As on the project side, mandatory rules are validated only when a child entry is
            // deleted from a document that is neither added nor deleted, minus any skipped rules.
            if (!DocRcState.IsAddOrDelete() && entityEntry.State == EntityState.Deleted)
            {
                var docRcHelperService = DataContextHelper.DocRcHelper(DocRc!);
                var arr = new List<string> { rule };
                var skipped = Array.Empty<string>();
                if (Context.TryGetValue<CustomArgumentSkipMandatoryRules>(out var args))
                    skipped = args.rulesToSkip;
                await docRcHelperService.ValidateMandatoryRulesAsync(arr.Except(skipped, StringComparer.OrdinalIgnoreCase), cancellationToken);
            }

            // The state is recorded even when nothing was validated.
            DeloContext.SetLogicState(key, DocRc, LogicState.StraightPassed);
        }

        /// <summary>
        /// Перевести документ в обратное состояние
        /// </summary>
        /// <param name="cancellationToken"></param>
        protected async Task RcSaveAsync(CancellationToken cancellationToken = default)
        {
            // The save is skipped when child lists are being deleted, the document is being
            // deleted, it already ran for this document, or skip logic is requested.
            if (Context.ContainsKey<CustomArgumentDeleteChildLists>() || DocRcState == EntityState.Deleted)
                return;
            if (DeloContext.GetLogicState("BasePrjDocMutationLogic_RcSave", DocRc) != LogicState.None)
                return;
            if (Context.ContainsKey<CustomArgumentPrjDocSkipLogic>())
                return;
            // Builds the mode string. An added document always uses "registr"; otherwise the mode
            // from CustomArgumentRcSaveMode is used, or "" when it is absent. ClearCtrlRes appends
            // ",clear_ctrl_res". For example, Added with ClearCtrlRes gives
            // "registr,clear_ctrl_res", and Modified with only ClearCtrlRes gives
            // ",clear_ctrl_res".
            string? rcSaveMode = null;
            if (Context.TryGetValue<CustomArgumentRcSaveMode>(out var arg))
                rcSaveMode = arg.rcSaveMode;
            var mode = DocRcState == EntityState.Added ? "registr" : rcSaveMode ?? "";
            if (Context.ContainsKey<CustomArgumentClearCtrlRes>())
                mode += ",clear_ctrl_res";
            // The current card and cabinet from the view context go along with the mode;
            // ReversePassed then stops repeated saves of the same document.
            await DataContextHelper.RcSaveAsync(DocRc!, DeloContext.ViewContext.CurrentCardDue,
                DeloContext.ViewContext.CurrentCabIsn, mode, cancellationToken);
            DeloContext.SetLogicState("BasePrjDocMutationLogic_RcSave", DocRc, LogicState.ReversePassed);
        }

        #endregion

        #region Resolution

        /// <summary>
        /// Сервис безопасности для резолюции
        /// </summary>
        protected ResolutionSecurityService ResolutionSecurityService { get; set; }
        
        /// <summary>
        /// Сервис безопасности, но для оригинала резолюции
        /// </summary>
        protected ResolutionSecurityService OriginalResolutionSecurityService { get; set; }

        /// <summary>
        /// InitResolutionRefsAsync fills these fields. OriginalResolution and
        /// OriginalResolutionSecurityService stay unassigned for an added resolution.
        /// </summary>
        protected IResolution? Resolution;
        protected IResolution? OriginalResolution;
        protected EntityEntry? ResolutionEntry;
        protected EntityState ResolutionState;

        /// <summary>
        /// Найти резолюцию по её ключу и проинициализировать свойства, относящиеся к резолюции
        /// </summary>
        /// <param name="key">Ключ резолюции</param>
        /// <param name="cancellationToken"></param>
        protected async Task InitResolutionByPrimaryKeyAsync(long? key, CancellationToken cancellationToken = default)
        {
            // Loads the resolution by key, then resolves its document and its security services.
            Resolution = await DataContextHelper.GetEntityByPrimaryKeyAsync<IResolution>(key, cancellationToken);
            await InitResolutionRefsAsync(cancellationToken);
        }

        /// <summary>
        /// Найти резолюцию по колонке и связанному c ней объекту и проинициализировать свойства, относящиеся к резолюции
        /// </summary>
        /// <param name="columnName">Свойство, содержащее ссылку на резолюцию</param>
        /// <param name="entity">Сущность, содержащая ссылку на резолюцию</param>
        /// <param name="cancellationToken"></param>
        protected async Task InitResolutionFromReferenceAsync(string columnName, IKeyedEntity entity, CancellationToken cancellationToken = default)
        {
            // Same as loading by key, but the resolution is reached through the reference in
            // columnName of entity.
            Resolution = await DataContextHelper.GetEntityFromReferenceAsync<IResolution>(columnName, entity, cancellationToken);
            await InitResolutionRefsAsync(cancellationToken);
        }

        /// <summary>
        /// Найти документ на основании того, на каком документе резолюция или на каких резолюциях резолюция находится
        /// </summary>
        /// <param name="resolution"></param>
        /// <param name="cancellationToken"></param>
        private async Task<IDocRc?> FindDocRcFromResolutionCascadeAsync(IResolution resolution,
            CancellationToken cancellationToken = default)
        {
            // Walks up the ParentResolution chain until a resolution with a DocRc is found. For
            // example, a child of a child reaches the top resolution's document. The result is
            // null if the top is reached without a document.
            var docRc = await DataContextHelper.GetEntityFromReferenceAsync(resolution, p => p.DocRc,
                cancellationToken);
            if (docRc != null)
                return docRc;
            if (resolution.ParentResolution != null)
                return await FindDocRcFromResolutionCascadeAsync(resolution.ParentResolution, cancellationToken);
            return null;
        }

        /// <summary>
        /// Инициализировать свойства резолюции и её оригинала
        /// </summary>
        protected async Task InitResolutionRefsAsync(CancellationToken cancellationToken = default)
        {
            // The entry is kept so the rights check can inspect which fields changed.
            ResolutionEntry = DataContext.Entry(Resolution!);
            ResolutionState = Context.GetEntityState(Resolution!);
            // Overwrites DocRc with the resolution's document; a resolution with no document
            // anywhere up its chain raises ENTITY_NOT_FOUND.
            DocRc = await FindDocRcFromResolutionCascadeAsync(Resolution!, cancellationToken);
            if (DocRc == null)
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND",
                    Resources.DocRc_name);
            ResolutionSecurityService = DataContextHelper.ResolutionSecurity(Resolution!, DocRc);

            // Only the document's state and current security service are set here; OriginalDocRc
            // and OriginalDocRcSecurityService are left unchanged.
            DocRcState = Context.GetEntityState(DocRc);
            DocRcSecurityService = DataContextHelper.DocRcSecurity(DocRc);
            // For an added resolution there is no original, so OriginalResolutionSecurityService
            // remains unassigned. CheckBaseResolutionRightsAsync handles this with its null check
            // and its ?? fallback.
            if (ResolutionState != EntityState.Added)
            {
                OriginalResolution = DataContextHelper.GetOriginalEntity<IResolution>(Resolution!);
                OriginalResolutionSecurityService = DataContextHelper.ResolutionSecurity(OriginalResolution, DocRc);
            }

            // SysParms is loaded through the caching service on every resolution initialization.
            SysParms = await ServiceProvider.GetRequiredService<SysParmsCachingService>().GetOrAddAsync(cancellationToken);
        }

        /// <summary>
        /// Throws at once when the change is not allowed. Otherwise it keeps only the first
        /// deferred error, because ??= leaves an earlier one in place.
        /// </summary>
        private static void SetExOrThrow(bool allowedToChange, BusinessLogicException exToThrow,
            ref BusinessLogicException? ex)
        {
            if (!allowedToChange)
                throw exToThrow;
            ex ??= exToThrow;
        }
        
        /// <summary>
        /// Changing any field in the author list needs author rights. Changing a field in the
        /// controller list needs author or controller rights. Weight is the only field whose sole
        /// change can make errors deferrable.
        /// </summary>
        private static readonly string[] _authorAttributes = new[] { "Due", "ItemNumber", "ResolutionText", "IsnCategory", "ResolutionDate", "NotifyAuthor", "PlanDate", "CascadeControl", "ControlDutyFlag", "LeftRezolution", "Cycle", "IsnParentResolution", nameof(IResolution.Weight) };
        private static readonly string[] _controllerAttributes = new[] { "DueController", "FactDate", "InterimDate", "Resume", "Summary", "Note", "ControlState", "Confidentional", "IsnStatusExec" };
        internal static readonly string[] AllowedToChangeAttr = new[] { nameof(IResolution.Weight) };

        /// <summary>
        /// Проверить права на данную резолюцию
        /// </summary>
        protected async Task CheckBaseResolutionRightsAsync(CancellationToken cancellationToken)
        {
            // Runs once per resolution within an operation.
            var checkBaseResolutionRightsKey = "BasePrjDocMutationLogic_CheckBaseResolutionRightsAsync";
            if (DeloContext.GetLogicState(checkBaseResolutionRightsKey, Resolution) != LogicState.None)
                return;
            // The user must be able to read the document, and, for an existing resolution, the
            // original resolution too.
            if (!await DocRcSecurityService!.CanReadAsync(cancellationToken))
                throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_NO_READ_RIGHT");
            if ((OriginalResolutionSecurityService != null) &&
                !await OriginalResolutionSecurityService.CanReadAsync(cancellationToken))
                throw BusinessErrorLoc<BusinessLogicException>("RESOLUTION_NO_READ_RIGHT");
            // count is the number of rights calls expected in this operation, and allowedToChange
            // says whether errors may be deferred. Both come from
            // CustomArgumentAllowedToChangeResolution when present. Otherwise count is the number
            // of changed resolutions in the tracker, and errors are deferrable only when this
            // resolution changed nothing but Weight and some other resolution also changed. For
            // example, reordering three resolutions by Weight gives count 3.
            int count = 0;
            bool allowedToChange = false;
            if (Context.TryGetValue<CustomArgumentAllowedToChangeResolution>(out var allowedToChangeCustomArgument))
            {
                count = allowedToChangeCustomArgument.Count;
                allowedToChange = allowedToChangeCustomArgument.IsAllow;
            }
            else
            {
                var resolutions =
                    DataContext.ChangeTracker.Get<IResolution>(p => p.State.HasAnyChange());
                count = resolutions.Count();
                if (ResolutionEntry!.State == EntityState.Modified && ResolutionEntry.OnlyFieldsChanged(AllowedToChangeAttr) && resolutions.Where(p => p != Resolution).Any())
                {
                    allowedToChange = true;
                }
            }

            BusinessLogicException? ex = null;
            // Project resolutions have their own rules: adding one needs edit-in-registration
            // rights on the document.
            if (Resolution!.KindResolution == ResolutionKind.Project)
            {
                if (ResolutionState == EntityState.Added)
                {
                    //Право на создание проекта резолюции по регистрируемому документу
                    if (!await DocRcSecurityService.CanEditInRegAsync(cancellationToken))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                            CardRightNames.EditRc);
                }
                else if (ResolutionState == EntityState.Deleted || (ResolutionState == EntityState.Modified && ResolutionEntry.AnyFieldsChangedExceptOf("AcceptControl")))
                {
                    // Deleting a project resolution, or changing fields other than AcceptControl,
                    // needs controller rights when the original had AcceptControl 1, and
                    // edit-in-registration rights otherwise.
                    if (OriginalResolution!.AcceptControl is 1)
                    {
                        //Право на редактирование проекта резолюции, когда в ней стоит признак "Принять на контроль" (Контролёр)
                        if (!await OriginalResolutionSecurityService!.IsControllerAsync(cancellationToken))
                            SetExOrThrow(allowedToChange, ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                                AbsoluteRightNames.ControlResolution), ref ex);
                    }
                    else
                    {
                        // Право на редактирование проекта резолюции, по регистрируемому документу
                        if (!await DocRcSecurityService.CanEditInRegAsync(cancellationToken))
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                                CardRightNames.EditRc);
                    }
                }

                // Setting AcceptControl to 1 on a new project resolution, or changing
                // AcceptControl or DueController, needs controller rights under the new values.
                if (ResolutionState == EntityState.Added || (ResolutionState == EntityState.Modified && ResolutionEntry.AnyFieldsChanged("AcceptControl", "DueController")))
                {
                    if (Resolution.AcceptControl is 1)
                    {
                        //Право на создание/редактирование проекта резолюции, когда в ней ставится/меняется признак "Принять на контроль" (Контролёр) 
                        if (!await ResolutionSecurityService.IsControllerAsync(cancellationToken))
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                                AbsoluteRightNames.ControlResolution);
                    }
                }
            }
            else if (ResolutionState == EntityState.Added)
            {
                // A new resolution that is neither sent nor approved may be added by its author or
                // its project author. Once it is sent or approved, only the author may add it.
                if (Resolution.SendDate == null && Resolution.Approved != 1)
                {
                    if (!await ResolutionSecurityService.IsResAuthorAsync(cancellationToken) &&
                        !await ResolutionSecurityService.IsResProjectAuthorAsync(cancellationToken))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE",
                            AbsoluteRightNames.AddResolution, AbsoluteRightNames.AddResolutionProject);
                }
                //Право на создание резолюции, когда резолюция содержит право доступа (ввод новой резолюции)
                else if (!await ResolutionSecurityService.IsResAuthorAsync(cancellationToken))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                        AbsoluteRightNames.AddResolution);
            }
            else
            {
                // An existing resolution that was not sent needs author or project-author rights
                // under the original values.
                if (OriginalResolution!.SendDate == null)
                {
                    if (!await OriginalResolutionSecurityService!.IsResAuthorAsync(cancellationToken) &&
                        !await OriginalResolutionSecurityService.IsResProjectAuthorAsync(cancellationToken))
                        SetExOrThrow(allowedToChange, ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE",
                            AbsoluteRightNames.AddResolution, AbsoluteRightNames.AddResolutionProject), ref ex);
                    // A changed Due also needs the new author or project author. The exception is
                    // an unsent resolution for which AuthorsInCBTechListAsync returns true.
                    if (OriginalResolution.Due != Resolution.Due &&
                        !(await ResolutionSecurityService.IsResAuthorAsync(cancellationToken) ||
                          await ResolutionSecurityService.IsResProjectAuthorAsync(cancellationToken)) &&
                        (Resolution.SendDate != null ||
                         !await DataContextHelper.ResolutionFunctions.AuthorsInCBTechListAsync(Resolution,
                             OriginalResolution, Context)))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE",
                            AbsoluteRightNames.AddResolution, AbsoluteRightNames.AddResolutionProject);

                    // Moving from unapproved (null counts as 0) to sent or approved needs author
                    // rights under the new values.
                    if (OriginalResolution.Approved.GetValueOrDefault() == 0 &&
                        (Resolution.SendDate != null || Resolution.Approved == 1))
                    {
                        if (!await ResolutionSecurityService.IsResAuthorAsync(cancellationToken))
                            SetExOrThrow(allowedToChange, ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                                AbsoluteRightNames.AddResolution), ref ex);
                    }

                    // Sending an approved resolution without author rights and without
                    // IsResProjectAuthorAsync('2') fails. A project author first gets
                    // RESOLUTION_SEND_NO_RIGHT. When deferring, ??= keeps that first error over
                    // the NO_RIGHT_DOUBLE that follows.
                    if (OriginalResolution.Approved == 1 && Resolution.SendDate != null &&
                        !await ResolutionSecurityService.IsResAuthorAsync(cancellationToken) &&
                        !await ResolutionSecurityService.IsResProjectAuthorAsync('2', cancellationToken))
                    {
                        if (await ResolutionSecurityService.IsResProjectAuthorAsync(cancellationToken))
                            SetExOrThrow(allowedToChange, BusinessErrorLoc<BusinessLogicException>("RESOLUTION_SEND_NO_RIGHT",
                                AbsoluteRightNames.AddResolutionProject), ref ex);
                        SetExOrThrow(allowedToChange, ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE",
                            AbsoluteRightNames.AddResolution, AbsoluteRightNames.AddResolutionProject), ref ex);
                    }
                }
                else
                {
                    // Looks for a changed repeat-resolution entry linked to this resolution,
                    // either by IsnRepeatRes or through its Resolutions list.
                    var repeatRes = DataContext.ChangeTracker.Get<IRepeatRes>(p => p.State.HasAnyChange()).FirstOrDefault(p =>
                        p.IsnRepeatRes == Resolution.IsnRepeatRes ||
                        p.Resolutions.Any(r => r == Resolution));

                    // For a sent resolution, three cases need author rights: deleting it, changing
                    // an author attribute, or touching a linked repeat entry. Otherwise, changing
                    // controller attributes needs author or controller rights.
                    if (ResolutionState == EntityState.Deleted ||
                        ResolutionState == EntityState.Modified && ResolutionEntry.AnyFieldsChanged(_authorAttributes) ||
                        repeatRes != null)
                    {
                        if (!await (OriginalResolutionSecurityService ?? ResolutionSecurityService).IsResAuthorAsync(cancellationToken))
                            SetExOrThrow(allowedToChange, ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                                AbsoluteRightNames.AddResolution), ref ex);
                    }
                    else if (ResolutionState == EntityState.Modified &&
                        ResolutionEntry.AnyFieldsChanged(_controllerAttributes) &&
                        !await OriginalResolutionSecurityService!.IsResAuthorAsync(cancellationToken) &&
                        !await OriginalResolutionSecurityService.IsControllerAsync(cancellationToken))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE",
                            AbsoluteRightNames.AddResolution, AbsoluteRightNames.ControlResolution);

                    // Changing Due on a sent resolution needs author rights under the new values,
                    // and this error is never deferred.
                    if (OriginalResolution.Due != Resolution.Due &&
                        !await ResolutionSecurityService.IsResAuthorAsync(cancellationToken))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                            AbsoluteRightNames.AddResolution);
                }
            }

            // Combines the deferred errors across calls. The first call stores its error with
            // CurrentCount 1. Each later call increments the counter and clears the stored error
            // if it had none of its own. When the counter reaches count, a stored error is thrown.
            // For example, with count 2, error E on the first call and none on the second, nothing
            // is thrown. With errors on both calls, E is thrown on the second.
            if (Context.TryGetValue<CustomArgumentAllowedToChangeResolutionInner>(out var arg))
            {
                arg.CurrentCount++;
                if (arg.Ex is not null && ex is null)
                    arg.Ex = null;
                if (arg.CurrentCount == count && arg.Ex is not null)
                    throw arg.Ex;
            }
            else
            {
                Context.AddArgument(new CustomArgumentAllowedToChangeResolutionInner { Ex = ex, CurrentCount = 1 });
            }

            // Reached only when no exception escaped; it blocks re-checking the same resolution.
            DeloContext.SetLogicState(checkBaseResolutionRightsKey, Resolution, LogicState.StraightPassed);
        }

        /// <summary>
        /// Перевести резолюцию в обратное состояние
        /// </summary>
        /// <param name="cancellationToken"></param>
        protected async Task ResolutionSaveAsync(CancellationToken cancellationToken = default)
        {
            // The save is skipped while child lists are being deleted or when the resolution is
            // deleted, and it runs at most once per resolution.
            if (Context.ContainsKey<CustomArgumentDeleteChildLists>() || ResolutionState == EntityState.Deleted)
                return;
            if (DeloContext.GetLogicState("BasePrjDocMutationLogic_ResolutionSave", Resolution) != LogicState.None)
                return;
            // Saves by IsnResolution with the current cabinet from the view context.
            await DataContextHelper.ResolutionSaveAsync(Resolution!.IsnResolution,
                DeloContext.ViewContext.CurrentCabIsn, cancellationToken);
            DeloContext.SetLogicState("BasePrjDocMutationLogic_ResolutionSave", Resolution, LogicState.ReversePassed);
        }

        /// <summary>
        /// Запомнить метку СШТУ
        /// </summary>
        /// <param name="cancellationToken"></param>
        protected Task SaveSstuForResolutionAsync(CancellationToken cancellationToken = default)
        {
            // Requires Resolution to be set; the returned task is passed back without awaiting, so
            // the caller must await it.
            return DataContextHelper.SstuFunctions.RememberSstuAsync(Resolution!, cancellationToken);
        }

        /// <summary>
        /// Сохранить метку СШТУ
        /// </summary>
        /// <param name="cancellationToken"></param>
        protected Task SaveSstuForResolutionReverseAsync(CancellationToken cancellationToken = default)
        {
            // Hands the current Resolution to SstuFunctions.SaveSstuAsync and returns that task
            // for the caller to await.
            return DataContextHelper.SstuFunctions.SaveSstuAsync(Resolution!, cancellationToken);
        }

        #endregion
    }
}

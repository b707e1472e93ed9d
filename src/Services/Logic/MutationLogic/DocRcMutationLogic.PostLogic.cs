/*
 * Runs after a card entity is saved. It fills defaults, validates and numbers the card, and sets
 * fields that other members of the partial class read later. The steps depend on the entry state
 * (Added, Modified, Deleted) and on typed arguments found in Context. For a Modified entry,
 * registration mode is also checked. On add, the key, kind and fallback values are assigned before
 * the validation block, so those checks see the filled card. The order number is resolved before
 * the free number is built, and that number before its uniqueness check. One early return, for
 * forward-filling on update, skips the number check and the mandatory-rule validation.
 */
namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

using System.Data;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.AppCache.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;

/// <summary>
/// Обработчик команд писем (для мутаторов писем)
/// </summary>
public partial class DocRcMutationLogic : BaseDocRcMutationLogic
{
    /// <summary>
    /// После сохранения
    /// </summary>
    /// <param name="entityEntry"></param>
    /// <param name="cancellationToken"></param>
    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Загружаем отклоненные поручения в удаляемых резолюциях для проверки статуса поручений
        if (entityEntry.State == EntityState.Deleted && Context.TryGetValue<CustomArgumentRcDeleteSpecMode>(out var argument))
        {
            // The flag is kept for later steps. RETURN_PRJ_STAGE also loads the associated
            // projects but leaves the flag false.
            this._deletePrjInDeletion = argument.modes.Contains(CustomArgumentRcDeleteSpecMode.DELETE_PRJ);
            if (this._deletePrjInDeletion || argument.modes.Contains(CustomArgumentRcDeleteSpecMode.RETURN_PRJ_STAGE))
            {
                // Loads the projects linked to this card into _prjInDeletion, where later steps of
                // the deletion can find them.
                this._prjInDeletion = await DataContextHelper.GetSvModPrjRcAssosiatedWith(DocRc, cancellationToken);
            }
        }

        // Если ранее регистрировали из поручения - ссылка на поручение может поменяться. Нужно заново проверить на решения и подписи
        if (Context.TryGetValue<CustomArgumentRegisterDocFromPrj>(out var customArgument) && customArgument.isnPrj != 0)
        {
            // An isnPrj of 0 means no linked assignment, so that check is skipped.
            var prj = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(customArgument.isnPrj, cancellationToken);
            await CheckPrjSignsAsync(prj, cancellationToken);
        }

        if (entityEntry.State == EntityState.Added)
        {
            // On add, the key always comes from the database sequence and overwrites any IsnDoc
            // set by the caller.
            DocRc.IsnDoc = await DataContextHelper.GetSeqAsync("seq_docprj_rc", cancellationToken);

            // если для группы документов задана инициативная резолюция, применяем правила по умолчанию для свойств
            if (this.Docgroup.DocgroupCl.InitiativeResolution == 1)
            {
                // Runs before the fallback assignments below. The ??= lines keep any AccessMode,
                // IsnDocvid or EDocument it sets, while KindDoc and DocYear are overwritten
                // regardless.
                await this.DocRcHelperService.ApplyDefaultRulesAsync(ApplyDefaultRulesPart.Properties, cancellationToken);
            }

            // The card's kind always follows the group's RcType, so the kind check further down
            // cannot fail for a newly added card.
            DocRc.KindDoc = (long)Docgroup.DocgroupCl.RcType!;
            DocRc.AccessMode ??= Docgroup.DocgroupCl.AccessMode;
            // For kind 2, a missing Iscollective or Anonim becomes 0, so the kind-2 required
            // checks below pass on add.
            if (!DocRc.Iscollective.HasValue && DocRc.KindDoc == 2)
            {
                DocRc.Iscollective = 0;
            }
            if (!DocRc.Anonim.HasValue && DocRc.KindDoc == 2)
            {
                DocRc.Anonim = 0;
            }
            DocRc.IsnDocvid ??= 0;
            DocRc.EDocument ??= 0;
            // DocYear is derived from DocDate. The numbering below also uses DocDate.Year.
            DocRc.DocYear = DocRc.DocDate.Year;
        }

        // Only a registration-mode save that changes the group can switch the card's kind.
        if (entityEntry.State == EntityState.Modified && Context.IsRcSaveModeRegistr() && entityEntry.AnyFieldsChanged(nameof(IDocRc.DueDocgroup)))
        {
            var newKindDoc = (long)Docgroup.DocgroupCl.RcType!;
            // Only a switch to kind 1 is handled here. If the new group has any other RcType,
            // KindDoc stays unchanged and the kind check below throws
            // DOC_RC_KIND_DOC_DOCGROUP_NO_MATCH.
            if (DocRc.KindDoc != newKindDoc && newKindDoc == 1)
            {
                // The kind is changed through the helper and then copied to the entity, so the
                // later kind check compares against the new value.
                await this.DataContextHelper.AdjustRcKindDocAsync(DocRc.IsnDoc!.Value, newKindDoc, cancellationToken);
                this.DocRc.KindDoc = newKindDoc;

                // признаки коллективного и анонимного обращения сбрасываются
                if (this.DocRc.Iscollective.HasValue)
                {
                    // Both flags are cleared only when they hold a value.
                    this.DocRc.Iscollective = null;
                }
                if (this.DocRc.Anonim.HasValue)
                {
                    this.DocRc.Anonim = null;
                }

                // The card's letter links are loaded before the scoped save below.
                var letters = await this.DataContextHelper.GetCollectionAsync<IDocRc, IRefLetter>(
                    this.DocRc,
                    p => p.RefLetters,
                    cancellationToken: cancellationToken);
                foreach (var letter in letters.Where(p => this.DataContext.Entry(p).State == EntityState.Added))
                {
                    // Letter links still pending insertion are detached, so the scoped save does
                    // not write them.
                    this.DataContext.Entry(letter).State = EntityState.Detached;
                }

                // The scoped save raises the after-create events for the card again, because
                // changing the kind is treated like creating a card of the new kind; the events
                // name the card's table, as the registry of objects does.
                var tableName = (await this.DataContextHelper.GetDbModelAsync(cancellationToken)).GetTableDbNameByInterface(typeof(IDocRc));
                // The callback only queues the after-create events for the card and finishes
                // synchronously.
                await this.SaveScopedChangesAsync((IServiceProvider _) =>
                {
                    this.DataContext.AppendAfterCreateEventsLocal(tableName, DocRc);
                    return Task.CompletedTask;
                }, cancellationToken: cancellationToken);
            }
        }

        // Картотеку и кабинет регистрации менять нельзя
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(IDocRc.IsnCardReg), false);
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(IDocRc.IsnCabinetReg), false);

        // All checks in this block run for both added and updated cards.
        if (entityEntry.State.IsAddOrUpdate())
        {
            if (DocRc.KindDoc != (long)Docgroup.DocgroupCl.RcType!)
            {
                throw new InvalidOperationException(SystemErrors.DOC_RC_KIND_DOC_DOCGROUP_NO_MATCH);
            }

            // Securlevel must be present.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocRc, long?>(DocRc.Securlevel, nameof(IDocRc.Securlevel), 0);

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocRc, long?>(DocRc.AccessMode, nameof(IDocRc.AccessMode));
            // AccessMode is required and must be 0 or 1.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IDocRc, long?>(DocRc.AccessMode, nameof(IDocRc.AccessMode),
                new long?[]
                {
                    0,
                    1,
                });
            // When the group fixes the access mode (AccessModeFixed == 1), the card's AccessMode
            // must equal the group's.
            if (Docgroup.DocgroupCl.AccessModeFixed == 1 && DocRc.AccessMode != Docgroup.DocgroupCl.AccessMode)
            {
                throw new InvalidOperationException(SystemErrors.DOC_RC_ACCESS_MODE_DOCGROUP_NO_MATCH);
            }

            // Проверки на даты без времени
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateDateHasNoTime<IDocRc>(DocRc.DocDate, nameof(IDocRc.DocDate));
            await ValidateSpecimenAsync(cancellationToken);

            // Для входящих документов должен быть указан корреспондент-отправитель
            if (DocRc.KindDoc == 1)
            {
                // For kind 1, correspondents marked for deletion do not count, and at least one
                // remaining correspondent must be of kind Output; otherwise TABLE_NOT_FILLED is
                // raised.
                var correspsActualStateIte = await DataContextHelper.GetCollectionAsync<IDocRc, IRefCorresp>(
                    DocRc,
                    p => p.RefCorresps,
                    cancellationToken: cancellationToken);
                var correspsActualState = correspsActualStateIte.Where(p => DataContext.Entry(p).State != EntityState.Deleted).Where(p => p.CorrespKind == CorrespKind.Output);
                if (!correspsActualState.Any())
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("TABLE_NOT_FILLED", Storage.Model.Properties.Resources.RefCorresp_name);
                }
            }

            // Проверки реквизитов в зависимости от вида документа
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDocRc, long?, long?>(DocRc.IsnDelivery, nameof(IDocRc.IsnDelivery), isRequired: true, true, DocRc.KindDoc, 1, 2);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDocRc, long?, long?>(DocRc.Iscollective, nameof(IDocRc.Iscollective), isRequired: true, true, DocRc.KindDoc, 2);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IDocRc, long?>(DocRc.Iscollective, nameof(IDocRc.Iscollective), new long?[]
            {
                0,
                1,
            });

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDocRc, string, long?>(DocRc.TelNum, nameof(IDocRc.TelNum), isRequired: false, true, DocRc.KindDoc, 1, 2);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDocRc, long?, long?>(DocRc.Anonim, nameof(IDocRc.Anonim), isRequired: true, true, DocRc.KindDoc, 2);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IDocRc, long?>(DocRc.Anonim, nameof(IDocRc.Anonim), new long?[]
            {
                0,
                1,
            });
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateDateHasNoTime<IDocRc>(DocRc.PlanDate, nameof(IDocRc.PlanDate));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateDateHasNoTime<IDocRc>(DocRc.FactDate, nameof(IDocRc.FactDate));
            // Undefined is stored as null, so the enum check on the entry below does not see that
            // value.
            if (DocRc.ControlState == ControlState.Undefined)
            {
                DocRc.ControlState = null;
            }

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(entityEntry, nameof(IDocRc.ControlState));

            // Cards may only belong to a group whose IsNode equals BoolType.True.
            if (!(Docgroup.DocgroupCl.IsNode == (long)BoolType.True))
            {
                throw new InvalidOperationException(SystemErrors.DOCGROUP_NOT_NODE);
            }

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IDocRc, long?>(DocRc.EDocument, nameof(IDocRc.EDocument), new long?[]
            {
                0,
                1,
            });
            // Specimen is checked against an EDocument value of 0. IsnDocvid must be present,
            // which the fallback of 0 on add satisfies.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDocRc, string, long?>(DocRc.Specimen, nameof(IDocRc.Specimen), isRequired: false, true, DocRc.EDocument, 0);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocRc, long?>(DocRc.IsnDocvid, nameof(IDocRc.IsnDocvid));
            // Only the date part of ReceiptDate is compared. A receipt date one day after DocDate
            // throws DOC_RC_RECEIPTDATE_TOO_BIG; the same day passes.
            if (DocRc.ReceiptDate != null)
            {
                if (DocRc.DocDate < DocRc.ReceiptDate.Value.Date)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_RECEIPTDATE_TOO_BIG");
                }
            }
        }

        // Действия при добавлении и регистрации
        if (entityEntry.State == EntityState.Added || (Context.IsRcSaveModeRegistr() && entityEntry.State != EntityState.Deleted))
        {
            // This block runs on add and on any non-delete save in registration mode.
            var defaultValuesCl = Docgroup.DocDefaultValues!;

            // Расчет плановой даты исполнения по сроку из значений по умолчанию
            if (this.DocRc.KindDoc == 1 && this.DocRc.PlanDate == null && DocDefaultValuesExtensions.TermExecW(defaultValuesCl) is not null)
            {
                // The plan date is computed only for kind 1 with no PlanDate and a default term.
                // PlanDate is set only when GetDateByOrganiz returns null and the first Output
                // correspondent has a CorrespDate. For example, a CorrespDate plus a term of 30
                // gives a PlanDate 30 days later.
                var correspsActualStateIte = await DataContextHelper.GetCollectionAsync<IDocRc, IRefCorresp>(
                            DocRc,
                            p => p.RefCorresps,
                            cancellationToken: cancellationToken);
                var correspsActualState = correspsActualStateIte.Where(p => DataContext.Entry(p).State != EntityState.Deleted);
                var sender = correspsActualState.FirstOrDefault(p => p.CorrespKind == CorrespKind.Output);
                var date = await DataContextHelper.GetDateByOrganiz(sender.DueOrganiz, DocRc.DocDate, cancellationToken);
                if (date == null && sender.CorrespDate != null)
                {
                    DocRc.PlanDate = sender.CorrespDate.Value.AddDays(DocDefaultValuesExtensions.TermExecW(defaultValuesCl).Value);
                }
            }

            // The true argument here contrasts with the false passed on the forward-fill update
            // path below.
            await ApplyForwardingRuleAsync(true, cancellationToken);
            await ApplyJournalRuleAsync(cancellationToken);
            await ApplyRegCardCabRuleAsync(cancellationToken);

            var numcreationHelperService = ServiceProvider.GetRequiredService<NumcreationDocRcHelperService>();


            // An order number is handled only for a new card or a changed group, and only when the
            // group's template uses one.
            if (entityEntry.IsAddedOrAnyFieldsChanged(nameof(IDocRc.DueDocgroup)) && NumcreationBase.UseOrderNum(Docgroup.DocgroupCl.Shablon))
            {
                // Both null and 0 count as no order number. In that case the next number is
                // requested for the node, the year of DocDate, the session id as a number (null
                // when absent) and the numbering base.
                if (!DocRc.OrderNum.HasValue || DocRc.OrderNum == 0)
                {
                    var (isnNode, dueDocgroup, isnNumBase) = await GetNumcreationParamsAsync(cancellationToken);
                    var islSid = default(long?);
                    var brirariaSessionId = DataContextHelper.GetBrirariaSessionId();
                    if (!string.IsNullOrEmpty(brirariaSessionId))
                    {
                        islSid = long.Parse(brirariaSessionId);
                    }
                    this.Logger.LogInformation("Получение GetNum2Async islSid={islSid}, isnNumBase={isnNumBase}, dueDocgroup={dueDocgroup}, YearNumber={year}", islSid, isnNumBase, dueDocgroup, DocRc.DocDate.Year);
                    DocRc.OrderNum = await DataContextHelper.GetNum2Async(isnNode, DocRc.DocDate.Year, islSid, isnNumBase, cancellationToken);
                }
                else
                {
                    // A preset order number must exist as a reservation in Numcreations for this
                    // node, year, number, session and numbering base. Without a session id, no
                    // reservation check is made.
                    var islSid = this.DataContextHelper.GetBrirariaSessionId();
                    if (!string.IsNullOrEmpty(islSid))
                    {
                        var (isnNode, dueDocgroup, isnNumBase) = await GetNumcreationParamsAsync(cancellationToken);

                        var existsReserved = await this.DataContext.Numcreations.AnyAsync(p
                                => p.IsnDocgroup == isnNode
                                && p.YearNumber == DocRc.DocDate.Year
                                && p.CurrentNumber == DocRc.OrderNum
                                && p.UserId == islSid
                                && p.IsnNumBase == isnNumBase,
                            cancellationToken);
                        if (!existsReserved)
                        {
                            this.Logger.LogWarning("Ошибка NUMCREATION_NOT_RESERVED islSid={islSid}, isnNumBase={isnNumBase}, dueDocgroup={dueDocgroup}, YearNumber={year}, CurrentNumber={orderNum}", islSid, isnNumBase, dueDocgroup, DocRc.DocDate.Year, this.DocRc.OrderNum);
                            throw BusinessErrorLoc<BusinessLogicException>("NUMCREATION_NOT_RESERVED");
                        }
                    }
                }
            }

            // OrderNum is never null when the free number is calculated.
            DocRc.OrderNum ??= 0;

            // Any unresolved parts of the template cause FREE_NUM_UNRESOLVED, with the parts
            // joined by ", " in the message.
            var freeNum = await numcreationHelperService.CalcFreeNumAsync(DocRc, Docgroup.DocgroupCl, cancellationToken);
            if (numcreationHelperService.Unresolved.Any())
            {
                throw BusinessErrorLoc<BusinessLogicException>("FREE_NUM_UNRESOLVED", string.Join(", ", numcreationHelperService.Unresolved.ToArray<object>()));
            }

            var dbModel = await DataContextHelper.GetDbModelAsync(cancellationToken);

            DocRc.FreeNum = freeNum;
            // FreeNum is cut to the column length first, so FreeNumSearch holds the upper-case
            // form of the stored value.
            dbModel.SliceColumnLength(DocRc, nameof(DocRc.FreeNum));
            DocRc.FreeNumSearch = DocRc.FreeNum.ToUpper();
        }

        // On a plain update outside registration, FORWARD_FILL_ON_UPDATE (case-insensitive)
        // reapplies the forwarding rule with false.
        if (!entityEntry.State.IsAddOrDelete() && !Context.IsRcSaveModeRegistr() && Context.TryGetValue<CustomArgumentRcSpecMode>(out var customArgument2) && customArgument2.modes.Contains(CustomArgumentRcSpecMode.FORWARD_FILL_ON_UPDATE, StringComparer.OrdinalIgnoreCase))
        {
            await ApplyForwardingRuleAsync(false, cancellationToken);
        }

        if (entityEntry.State != EntityState.Deleted && Context.ContainsKey<CustomArgumentAppendJournalByForward>())
        {
            // При заполнении по правилам пересылки на обновлении дальнейшая обработка не выполняется
            if (Context.TryGetValue<CustomArgumentRcSpecMode>(out var argument2) && argument2.modes.Contains(CustomArgumentRcSpecMode.FORWARD_FILL_ON_UPDATE, StringComparer.OrdinalIgnoreCase))
            {
                // This returns before the free-number check and the mandatory-rule validation, so
                // a forward-fill update skips both.
                return;
            }

            var forwards = await DataContextHelper.GetCollectionAsync<IDocRc, IForward>(
                DocRc,
                p => p.Forwards,
                cancellationToken: cancellationToken);
            // The addressees of forwards added in this save are collected into
            // _depToJournalbyForward for later journal entries.
            this._depToJournalbyForward.AddRange(forwards.Where(f => this.DataContext.Entry(f).State == EntityState.Added).Select(f => f.DueAdresat));
        }

        // Проверка регистрационного номера
        if (entityEntry.State.IsAddOrUpdate())
        {
            // Every added or updated card needs a non-empty FreeNum. Uniqueness is checked only on
            // add or when FreeNum or the group changed.
            if (string.IsNullOrEmpty(DocRc.FreeNum))
            {
                throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_FREE_NUM_IS_NULL");
            }

            if (entityEntry.IsAddedOrAnyFieldsChanged(nameof(DocRc.FreeNum), nameof(DocRc.DueDocgroup)))
            {
                await this.CheckFreeNumIsUniqueAsync(cancellationToken);
            }
        }

        if (entityEntry.State == EntityState.Added)
        {
            // On add, every mandatory rule is validated except the names given in
            // CustomArgumentSkipMandatoryRules, which are compared case-insensitively.
            var manualSkipRulesNames = Array.Empty<string>();
            if (Context.TryGetValue<CustomArgumentSkipMandatoryRules>(out var skipArg))
            {
                manualSkipRulesNames = skipArg.rulesToSkip;
            }

            await this.DocRcHelperService.ValidateMandatoryRulesAsync(DocDefaultValuesExtensions.AllMandatoryRules.Except(manualSkipRulesNames, StringComparer.OrdinalIgnoreCase), cancellationToken);

            // Отмечаем необходимость создания значений доп. реквизитов
            if (this.DocRc.ArRcValue == null && ArValueHelperService.CheckArMandatory<IArRcValue>(this.Docgroup))
            {
                // Set when the card has no additional-attribute values but the group requires
                // them, so they can be created later.
                this._needToCreateArRcValue = true;
            }
        }

        if (entityEntry.State == EntityState.Modified)
        {
            // Updates check only these four rules by default. A group change widens the check to
            // all mandatory rules.
            IEnumerable<string> defaultMandatoryRuleNames = new HashSet<string>() { nameof(DocDefaultValuesExtensions.ANNOTAT_M), nameof(DocDefaultValuesExtensions.CONSISTS_M), nameof(DocDefaultValuesExtensions.ISN_DELIVERY_M), nameof(DocDefaultValuesExtensions.TERM_EXEC_M), };
            if (entityEntry.AnyFieldsChanged(nameof(DocRc.DueDocgroup)))
            {
                defaultMandatoryRuleNames = DocDefaultValuesExtensions.AllMandatoryRules;

                // запоминаем, изменялись ли значения доп. реквизитов документа
                this._arRcValueUpdated = this.DataContext.ChangeTracker
                    .Get<IArRcValue>(p => p.State == EntityState.Modified)
                    .Any(p => Nullable.Equals(p.IsnRc, this.DocRc.IsnDoc));
                // The values count as updated if any tracked value for this card is Modified, or
                // if there are both a Deleted and an Added one for it.
                if (!this._arRcValueUpdated)
                {
                    this._arRcValueUpdated = this.DataContext.ChangeTracker
                        .Get<IArRcValue>(p => p.State == EntityState.Deleted)
                        .Any(p => Nullable.Equals(p.IsnRc, this.DocRc.IsnDoc)) &&
                        this.DataContext.ChangeTracker
                        .Get<IArRcValue>(p => p.State == EntityState.Added)
                        .Any(p => Nullable.Equals(p.IsnRc, this.DocRc.IsnDoc));
                }
            }

            var manualSkipRulesNames = Array.Empty<string>();
            if (Context.TryGetValue<CustomArgumentSkipMandatoryRules>(out var skipArg))
            {
                manualSkipRulesNames = skipArg.rulesToSkip;
            }

            // Rule names from the skip argument are removed case-insensitively, as on add.
            await this.DocRcHelperService.ValidateMandatoryRulesAsync(defaultMandatoryRuleNames.Except(manualSkipRulesNames, StringComparer.OrdinalIgnoreCase), cancellationToken);
        }
    }
}

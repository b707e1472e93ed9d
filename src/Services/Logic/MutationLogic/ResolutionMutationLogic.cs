/*
 * Enforces the business rules for saving a resolution, an item or a resolution project that
 * belongs to a document. ApplyPreLogicAsync stores the tracked entity in the shared Resolution
 * field and loads its references, so it must run before CheckRightsAsync and ApplyPostLogicAsync,
 * which read Resolution, OriginalResolution and DocRc. The post stage validates and normalizes
 * fields, guards the parent chain against cycles, computes Layer and Weight, and on deletion
 * either deletes or re-parents the children. ApplyLogicReverseAsync then re-saves the card after a
 * delete, relinks a repeated resolution, cascades a changed plan date to children and calls the
 * numbering and Sstu steps.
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
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    using Localization = Briraria.Delo.Platform.Storage.Model.Localization;
    using Properties = Briraria.Delo.Platform.Storage.Model.Properties;

    /// <summary>
    /// Логика обработки резолюции.
    /// </summary>
    public class ResolutionMutationLogic : BasePrjDocMutationLogic
    {
        /// <summary>
        /// Only hands the service provider and middleware context to the base logic; all per-entity
        /// state is set later by ApplyPreLogicAsync.
        /// </summary>
        public ResolutionMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {

        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The direct cast throws InvalidCastException if the entry holds anything other than
            // an IResolution; every later stage reads this field instead of the entry.
            Resolution = (IResolution)entityEntry.Entity;
            // References are loaded here, before the rights check, because that check and the post
            // logic read DocRc and OriginalResolution.
            await InitResolutionRefsAsync(cancellationToken);
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The base rights check runs for every kind and state; the extra author check below
            // applies only to ordinary resolutions.
            await CheckBaseResolutionRightsAsync(cancellationToken);

            if (Resolution.KindResolution == ResolutionKind.Resolution)
            {
                // && binds tighter than ||, so this is Added, or Modified with Due changed; edits
                // to other fields of an existing resolution skip the author check.
                if (entityEntry.State == EntityState.Added || entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(Resolution.Due)))
                {
                    // The check is skipped while the card itself is being added, in registration
                    // save mode, or when Due does not start with "0.".
                    if (DocRcState != EntityState.Added && !Context.IsRcSaveModeRegistr() && Resolution.Due.StartsWith("0."))
                    {
                        bool resUnlim = User.HasDeloRight(AbsoluteRightDelo.AddResolutionIsUnlim);
                        bool resProjUnlim = User.HasDeloRight(AbsoluteRightDelo.AddResolutionProjectIsUnlim);
                        // A user holding both unlimited rights passes at once; holding only one of
                        // them still leads to the department lookup below.
                        if (!resUnlim || !resProjUnlim)
                        {
                            var dep = await DataContextHelper.GetDepartmentAsync(Resolution.Due, cancellationToken);
                            var refAccessCards = await DataContextHelper.GetCollectionAsync(DocRc, p => p.RefAccessCards, cancellationToken);
                            // Only a Due whose department matches none of the card's access cards
                            // needs the author check; a Due with no department found passes.
                            if (dep != null && !refAccessCards.Any(p => p.Due == dep.Dep.DepartmentDue))
                            {
                                // An unsent resolution may be saved by its author with the
                                // resolution right, by the project author with the project right,
                                // or, when AuthorsInCBTechListAsync is true, by a user holding
                                // either right.
                                if (Resolution.SendDate == null)
                                {
                                    if (!((await ResolutionSecurityService.IsResAuthorAsync(cancellationToken) && resUnlim) || (await ResolutionSecurityService.IsResProjectAuthorAsync(cancellationToken) && resProjUnlim)
                                        || (await DataContextHelper.ResolutionFunctions.AuthorsInCBTechListAsync(Resolution, OriginalResolution, Context) && (resUnlim || resProjUnlim))))
                                    {
                                        throw BusinessErrorLoc<BusinessLogicException>("RESOLUTION_INVALID_AUTHOR_RC");
                                    }
                                }
                                else if (!(await ResolutionSecurityService.IsResAuthorAsync(cancellationToken) && resUnlim))
                                {
                                    throw BusinessErrorLoc<BusinessLogicException>("RESOLUTION_INVALID_AUTHOR_RC");
                                }
                            }
                        }
                    }
                }
            }
        }

        // Дополнить номер нулями до 10 разрядов (для правильного упорядочения)
        private static string PadedNum(string num)
        {
            // Walks the string from the end, counting the current run of digits in k, and pads
            // each run to 10 digits when a non-digit ends it. Example: "3.12" gives "2", "12",
            // then the dot pads the run to "0000000012" and is prepended, then "3" is read and
            // padded after the loop, giving "0000000003.0000000012". An empty string returns "",
            // and runs of 10 or more digits get no zeros.
            string padedNum = "";
            int k = 0;
            for (int i = num.Length - 1; i != -1; i--)
            {
                if (char.IsDigit(num[i]))
                    k++;
                else if (k != 0)
                {
                    // Math.Max keeps the substring length at zero for runs of 10 or more digits;
                    // the literal has enough zeros for any shorter run.
                    padedNum = "00000000000".Substring(0, Math.Max(10 - k, 0)) + padedNum;
                    k = 0;
                }
                // Every character, digit or not, is copied to the front of the result after any
                // padding, so the order of the source is kept.
                padedNum = num[i] + padedNum;
            }
            // A digit run at the start of the string is not followed by a non-digit, so it is
            // padded here after the loop.
            if (k != 0)
                padedNum = "00000000000".Substring(0, Math.Max(10 - k, 0)) + padedNum;

            return padedNum;
        }

        /// <summary>
        /// Рассчитать позицию в дереве. Из модуля Delo.
        /// </summary>
        private async Task CalcTreePositionAsync(CancellationToken cancellationToken = default)
        {
            //блок расчета позиции в дереве 
            var parent = await DataContextHelper.GetEntityFromReferenceAsync(Resolution, p => p.ParentResolution, cancellationToken);
            // Layer is one deeper than the parent, or 1 for a root resolution; the parent loaded
            // above is only read when a parent ISN is set.
            if (Resolution.IsnParentResolution != null)
                Resolution.Layer = (parent.Layer) + 1;
            else
                Resolution.Layer = 1;

            // весь документ
            var docRes = await DataContext.Resolutions.Where(p => p.IsnRefDoc == Resolution.IsnRefDoc && p.IsnParentResolution == Resolution.IsnParentResolution).AsNoTracking().ToListAsync(cancellationToken);
            // An existing weight is kept unless the resolution is being sent or moved to another
            // parent; otherwise only a resolution without one gets a computed position.
            if (Resolution.Weight == null || (OriginalResolution != null &&
                (Resolution.IsnParentResolution != OriginalResolution.IsnParentResolution ||
                 (Resolution.SendDate != null && OriginalResolution.SendDate == null))))
            {
                // numID stays empty for every kind but an item, which makes the item comparison in
                // the loop never stop.
                string numID = "";
                if (Resolution.IsItem())
                {
                    // Items are placed only among item siblings, ordered by their padded
                    // ItemNumber.
                    docRes = docRes.Where(r => r.KindResolution == ResolutionKind.Item).ToList();
                    numID = PadedNum(Resolution.ItemNumber);
                }
                else if (Resolution.IsResolution())
                {
                    // A resolution is placed only among sibling resolutions that have already been
                    // sent; projects and other kinds keep all siblings.
                    docRes = docRes.Where(r => r.SendDate != null).ToList();
                }

                // The loop below relies on this ascending Weight order to find the gap before the
                // first sibling that should follow the current one.
                docRes = docRes.OrderBy(r => r.Weight).ToList();
                // A project always goes last among its siblings: with sibling weights 2 and 7 it
                // gets 8, and with no siblings it gets 1.
                if (Resolution.IsResProject())
                {
                    long maxW = 0;
                    if (docRes.Any())
                        maxW = docRes.Select(r => r.Weight.GetValueOrDefault()).Max();
                    Resolution.Weight = maxW + 1;
                }
                else
                {
                    // For a resolution being sent, equal dates are not broken by ISN, so it is
                    // placed after every sibling with the same ResolutionDate.
                    bool isBeingSent = OriginalResolution != null && Resolution.SendDate != null && OriginalResolution.SendDate == null;

                    // curWeight holds the weight of the last sibling that stays before the current
                    // one; prevWeight the weight of the sibling where the loop stopped.
                    long curWeight = 0, prevWeight = 0;
                    bool flagOut = false;      // выход из цикла, если нужная позиция найдена

                    foreach (var res in docRes)
                    {
                        if (res.IsItem())
                        {
                            // The ordinal string comparison of padded numbers orders item numbers
                            // numerically: "2" pads to "0000000002", which sorts before
                            // "0000000010".
                            flagOut = numID != "" && numID.CompareTo(PadedNum(res.ItemNumber)) == -1;
                        }
                        else
                        {
                            // A non-item sibling comes after the current resolution when its date
                            // is later, or when dates match and, unless being sent, its ISN is
                            // larger.
                            flagOut = res.ResolutionDate > Resolution.ResolutionDate ||
                                       (res.ResolutionDate == Resolution.ResolutionDate && !isBeingSent &&
                                        res.IsnResolution > Resolution.IsnResolution);
                        }

                        prevWeight = res.Weight.Value;
                        // On a stop prevWeight keeps the stopping sibling's weight and curWeight
                        // is not advanced.
                        if (flagOut)
                            break;

                        curWeight = prevWeight;
                    }

                    // When no sibling should follow, the resolution goes after the last one: with
                    // weights 1 and 5 it gets 6.
                    if (!flagOut)
                        prevWeight = curWeight + 1;
                    // Takes the slot just after curWeight but never beyond the stopping sibling:
                    // stopping at weight 5 after weight 1 gives 2, while stopping at 3 after 2
                    // gives 3, the same weight as that sibling; stopping at the first sibling
                    // gives 1.
                    Resolution.Weight = Math.Min(curWeight + 1, prevWeight);
                }
            }
        }

        /// <summary>
        /// Применить бизнес-логику
        /// </summary>
        /// <param name="entityEntry"></param>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // The new ISN is taken from the sequence before any other step, so the
                // self-parent, cycle and position checks below compare against the real key.
                Resolution.IsnResolution = await DataContextHelper.GetSeqAsync("seq_resolution", cancellationToken);
                var confidential = Resolution.Confidentional; // Пока на фронте и на экранных формах нет соответствующего реквизита
                // A missing confidentiality value defaults to 0; the item rules below reject any
                // other value, so a new item with no value passes.
                if (confidential == null)
                {
                    confidential = 0; // Резолюции создаются публичные
                    Resolution.Confidentional = confidential;
                }
            }

            if (entityEntry.State == EntityState.Added)
            {
                // The document reference and kind are filled from the card only when the caller
                // left them empty.
                Resolution.IsnRefDoc ??= DocRc.IsnDoc;
                Resolution.KindDoc ??= DocRc.KindDoc;
            }

            // Field rules run on both add and update; deletions only get the reply check in the
            // else branch.
            if (entityEntry.State.IsAddOrUpdate())
            {
                // An item must have no Due, no parent, no author notification and no cycle, must
                // have ItemNumber and SendDate, and needs DueController when AcceptControl is 1.
                if (Resolution.IsItem())
                {
                    if (!string.IsNullOrEmpty(Resolution.Due))
                        throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_ITEM_DUE);
                    // ValidateValueRequired is called with the ResourceManagerWrapperDelo
                    // resources used by the other required-field checks in this method.
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IResolution, string>(Resolution.ItemNumber, nameof(Resolution.ItemNumber));
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IResolution, DateTime?>(Resolution.SendDate, nameof(Resolution.SendDate));
                    if (Resolution.IsnParentResolution != null)
                        throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_ITEM_ISN_PARENT_RESOLUTION);
                    if (Resolution.NotifyAuthor == 1)
                        throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_ITEM_NOTIFY_AUTHOR);
                    if (Resolution.Cycle == "1")
                        throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_ITEM_CYCLE);

                    // This runs before AcceptControl is defaulted, so a null value never triggers
                    // it.
                    if (Resolution.AcceptControl == 1 && Resolution.DueController == null)
                        throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_ITEM_ACCEPT_CONTROL);
                    // The error message is built from the localized column and entity names
                    // through string.Format.
                    if (Resolution.Confidentional != 0)
                        throw new InvalidOperationException(string.Format(Localization.SystemErrors.COLUMN_FILLED_INVALID, Properties.Resources.Resolution_Confidentional_name, Properties.Resources.Resolution_name));
                    // Defaulting happens after the checks above, so a null AcceptControl is stored
                    // as 0.
                    if (Resolution.AcceptControl == null)
                    {
                        // По умолчанию контроль за поручением = нет.
                        Resolution.AcceptControl = 0;
                    }

                    // Признак "Контроль за поручением" изменился, в то время как состояние контроля осталось прежним - возвращаем его в 0.
                    if (Resolution.AcceptControl == 1 && entityEntry.AnyFieldsChanged(new[] {
                            nameof(Resolution.DueController)
                       }) && !entityEntry.AnyFieldsChanged(nameof(Resolution.AcceptControl)))
                        Resolution.AcceptControl = 0;
                }
                else
                {
                    // Обязательные поля для резолюции.
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IResolution, string>(Resolution.Due, nameof(Resolution.Due));
                    // A project may not carry LeftRezolution equal to 1; a non-project needs
                    // ResolutionDate and, when ControlState is set, a DueController.
                    if (Resolution.IsResProject())
                    {
                        if (Resolution.LeftRezolution == 1)
                            throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_RESPROJECT_LEFT_RESOLUTION);
                    }
                    else
                    {
                        // Required only for non-projects, since the tree position of sent
                        // resolutions is ordered by this date.
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IResolution, DateTime?>(Resolution.ResolutionDate, nameof(Resolution.ResolutionDate));
                        if (Resolution.ControlState != null)
                            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IResolution, string>(Resolution.DueController, nameof(Resolution.DueController));
                    }
                }

                // Checks that compare with OriginalResolution run only on update, where the
                // original values exist.
                if (entityEntry.State == EntityState.Modified)
                {
                    // KindResolution and LeftRezolution are fixed after creation; changing either
                    // fails validation.
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(Resolution.KindResolution), false);
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(Resolution.LeftRezolution), false);

                    // Строка резолюции была отправлена, но что-то пошло не так
                    // Пытаемся конвертировать в проект
                    if (OriginalResolution.SendDate != null)
                    {
                        // Once sent, SendDate cannot be cleared, so a sent resolution cannot
                        // return to being a project.
                        if (Resolution.SendDate == null)
                        {
                            throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_NO_CONVERT_TO_PROJECT);
                        }
                    }
                    // Acceptance control that was on may be turned off (0 or null) only in the
                    // same save that changes DueController.
                    if (OriginalResolution.AcceptControl == 1 && (Resolution.AcceptControl.GetValueOrDefault() == 0 && !entityEntry.AnyFieldsChanged(new[] { nameof(Resolution.DueController) })))
                    {
                        throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_NO_CANCEL_ACCEPT_CONTROL);
                    }

                    // With reply protection on, a sent resolution whose text, Due, ResolutionDate
                    // or PlanDate changed is checked for an existing reply.
                    if (OriginalResolution.SendDate != null && SysParms.ResolutionReplyProtected())
                    {
                        var docGroupRc = await DataContextHelper.GetDocgroupAsync(DocRc.DueDocgroup, cancellationToken);
                        // The variable is true when any of ResolutionText, Due or ResolutionDate
                        // changed; it is used under that name below.
                        bool isNotPropertiesChanged = entityEntry.AnyFieldsChanged(new[] { nameof(Resolution.ResolutionText), nameof(Resolution.Due), nameof(Resolution.ResolutionDate) });
                        bool isPlanDateChanged = entityEntry.AnyFieldsChanged(new[] { nameof(Resolution.PlanDate) });
                        // True only when PlanDate changed and none of the three fields above did;
                        // such a change skips the reply check in most cases.
                        bool changeOfPlanDate = isPlanDateChanged && !isNotPropertiesChanged; // Только изменился плановый срок.

                        if (isNotPropertiesChanged || isPlanDateChanged)
                        {
                            bool continueEditCheck = true;

                            // A plan-date-only change keeps the reply check only when the document
                            // group has ResProlongation other than 1, the resolution has a
                            // category, and that category's PlanProtected is 1.
                            if (changeOfPlanDate)
                            {
                                // Нет продления сроков или резолюция с категорией не продлеваемой исполнением.
                                if ((docGroupRc.DocgroupCl.ResProlongation != 1) && (Resolution.IsnCategory != null))
                                {
                                    // Single throws if the cached category table holds no row, or
                                    // more than one, for IsnCategory.
                                    if ((await Cache.GetOrCreateTableAsync<IResolutionCategoryCl>(cancellationToken)).Single(p => p.IsnLclassif == Resolution.IsnCategory).PlanProtected != 1)
                                        continueEditCheck = false;
                                }
                                else
                                    continueEditCheck = false;
                            }
                            if (continueEditCheck)
                            {
                                // Replies added in this same save are ignored; any earlier reply
                                // with a ReplyDate blocks the edit.
                                if ((await DataContextHelper.GetCollectionAsync(Resolution, p => p.Replies, cancellationToken)).Any(p => p.ReplyDate != null && DataContext.Entry(p).State != EntityState.Added)) // Уже есть ответ.
                                    throw BusinessErrorLoc<BusinessLogicException>("RESOLUTION_NO_EDIT_REPLY");
                            }
                        }
                    }
                }

                // The plan date keeps only its date part, dropping any time of day sent by the
                // caller.
                if (Resolution.PlanDate.HasValue)
                    Resolution.PlanDate = Resolution.PlanDate.Value.Date;

                if (Resolution.ResolutionText != null)
                {
                    // Trailing whitespace is removed, and text made only of whitespace is stored
                    // as null; the property is reassigned only when trimming changed the length.
                    string resolutionText = Resolution.ResolutionText.TrimEnd();
                    if (resolutionText.Length != Resolution.ResolutionText.Length)
                        Resolution.ResolutionText = resolutionText == string.Empty ? null : resolutionText;
                }

                // Every non-project needs at least one reply not being deleted in this save;
                // projects may lose their last reply.
                if (!Resolution.IsResProject())  // Для проекта перенаправления нельзя удалить последнюю ссылку на адресата
                    if (!(await DataContextHelper.GetCollectionAsync(Resolution, p => p.Replies, cancellationToken)).Any(p => DataContext.Entry(p).State != EntityState.Deleted))
                        throw BusinessErrorLoc<BusinessLogicException>("RESOLUTION_NO_REPLY");
            }
            else if (entityEntry.State == EntityState.Deleted)
            {
                // Deleting a sent resolution is blocked when delete protection is on and any reply
                // has a ReplyDate; here replies added in this save are not excluded.
                if (OriginalResolution.SendDate != null && SysParms.ResolutionReplyDeleteProtected()) // Отправленная резолюция
                {
                    if ((await DataContextHelper.GetCollectionAsync(Resolution, p => p.Replies, cancellationToken)).Any(p => p.ReplyDate != null))  // Уже есть ответ.
                        throw BusinessErrorLoc<BusinessLogicException>("RESOLUTION_NO_DELETE_REPLY");
                }
            }

            if (entityEntry.State == EntityState.Modified)
            {
                // On the transition from unsent to sent, Approved is forced to 1 whatever the
                // caller set.
                if (OriginalResolution.SendDate == null)
                {
                    if (Resolution.SendDate != null)
                        if (Resolution.Approved != 1)
                            Resolution.Approved = 1;
                }
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                // Для резолюций (кроме проектов резолюций) добавляем в таблицу RESOLUTIONS по умолчанию так как выбрано "Требует согласования = Нет"
                // Driver определенно нет, никакого тригера не выявлено
                // FrontEnd устанавливает в ноль
                if (Resolution.SendDate == null)
                    if (Resolution.Approved == null)
                        Resolution.Approved = 0;

                // Отправка резолюции пользователям
                if (Resolution.SendDate != null)
                {
                    // Если это не старая резолюция и время резолюции было меняться то прогоняем через TruncateToSec
                    if (OriginalResolution == default || (OriginalResolution.SendDate == default || OriginalResolution.SendDate.Value.TruncateToSec() != Resolution.SendDate.Value.TruncateToSec()))
                    {
                        // SendDate is cut to whole seconds when the resolution is new, was unsent,
                        // or its time changed at second precision; an unchanged time keeps its
                        // stored value.
                        Resolution.SendDate = Resolution.SendDate.Value.TruncateToSec();
                    }
                }

                // The parent must differ from the resolution, exist, and belong to the same
                // document.
                if (Resolution.IsnParentResolution != null)
                {
                    // Родительская резолюция не может указывать на текущую
                    if (Resolution.IsnResolution == Resolution.IsnParentResolution)
                        throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_PARENT_SELF);

                    var parentResolution = await DataContextHelper.GetEntityFromReferenceAsync(Resolution, p => p.ParentResolution, cancellationToken);
                    if (parentResolution == null)
                        throw BusinessErrorLoc<BusinessLogicException>("RESOLUTION_PARENT_NOT_FOUND");
                    if (parentResolution.IsnRefDoc != Resolution.IsnRefDoc)
                        throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_PARENT_INVALID_RC);

                    // Проходим вверх по дереву, для выявления циклических зависимостей
                    if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(new[] { nameof(Resolution.IsnParentResolution) }))
                    {
                        // Walks up from the new parent to the root; meeting the resolution's own
                        // ISN means it would become its own ancestor. Example: with B under A and
                        // C under B, setting A's parent to C visits B and then A, and throws.
                        long? parentResIsn = Resolution.IsnParentResolution;
                        while (parentResIsn != null)
                        {
                            parentResIsn = (await DataContextHelper.GetEntityByPrimaryKeyAsync<IResolution>(parentResIsn, cancellationToken)).IsnParentResolution;
                            if (Resolution.IsnResolution == parentResIsn)
                                throw new InvalidOperationException(Localization.SystemErrors.RESOLUTION_PARENT_SELF_CHILD);
                        };
                    }
                }

                // Позиция в дереве уже установлена
                bool positionUnchanged = false;
                // Position is kept when Weight and a non-zero Layer exist and either the entry is
                // neither added nor modified, or it stays under the same parent, is not being sent
                // and its Weight is unchanged.
                if (Resolution.Weight != null && Resolution.Layer != 0 && Resolution.Layer != null)
                {
                    if (entityEntry.State != EntityState.Added)
                    {
                        if (entityEntry.State != EntityState.Modified)
                            positionUnchanged = true;
                        else if (Resolution.IsnParentResolution == OriginalResolution.IsnParentResolution)
                        {
                            // Можно и не перерасчитывать, позиция внутри родителя не изменилась.
                            if (!(Resolution.SendDate != null && OriginalResolution.SendDate == null))
                            {
                                // A Weight changed by the caller forces the call below, but
                                // CalcTreePositionAsync keeps a non-null Weight unless the parent
                                // changed or the resolution is being sent, so mainly Layer is
                                // recomputed.
                                if (Resolution.Weight == OriginalResolution.Weight)
                                {
                                    positionUnchanged = true;
                                }
                            }
                        }
                    }
                }

                // Первичное вычисление позиции для поисковика
                if (!positionUnchanged)
                    await CalcTreePositionAsync(cancellationToken);
            }

            // ResolutionState is the shared state captured for this resolution; deletion handles
            // children either by deleting them or by moving them up one level.
            if (ResolutionState == EntityState.Deleted)
            {
                // With CustomArgumentDeleteChildren, only direct children are deleted here; the
                // same argument is passed to the nested save so their own handling takes this
                // branch again.
                if (Context.ContainsKey<CustomArgumentDeleteChildren>())
                {
                    // Пытаемся удалить резолюцию с дочерними элементами явно.
                    var childResolutions = await DataContext.Resolutions.AsNoTracking().Where(p => p.IsnRefDoc == Resolution.IsnRefDoc && p.IsnResolution != Resolution.IsnResolution && p.IsnParentResolution == Resolution.IsnResolution).ToListAsync(cancellationToken);
                    // Children are read without tracking, so DeleteChildResolutionsAsync marks
                    // them deleted in a separate scoped context.
                    await DeleteChildResolutionsAsync(childResolutions, cancellationToken);
                }
                else
                {
                    // .Net core не делает cascade удаления.
                    var docResolutions = await DataContext.Resolutions.AsNoTracking().Where(p => p.IsnRefDoc == Resolution.IsnRefDoc && p.IsnResolution != Resolution.IsnResolution).ToListAsync(cancellationToken);
                    // Direct children are moved up in their existing Weight order, so their
                    // relative order survives the move.
                    var childResolutions = docResolutions.Where(p => p.IsnParentResolution == Resolution.IsnResolution).OrderBy(p => p.Weight.GetValueOrDefault()).ToList();
                    // Moved children are appended after the deleted resolution's siblings; Max
                    // over an empty nullable sequence gives null, so with no siblings numbering
                    // starts at 1.
                    long maxWeight = docResolutions.Where(r => r.IsnParentResolution == Resolution.IsnParentResolution).Max(r => r.Weight).GetValueOrDefault();

                    // Children take the deleted resolution's layer; their descendants go one layer
                    // deeper at each step of the recursion.
                    await UpdateChildResolutionsAsync(docResolutions, childResolutions, maxWeight: maxWeight, layer: Resolution.Layer.Value, cancellationToken);
                }
            }

            // Runs for every state, including deletion, after all field changes above.
            await SaveSstuForResolutionAsync(cancellationToken);
        }

        private async Task DeleteChildResolutionsAsync(IEnumerable<IResolution> childResolutions, CancellationToken cancellationToken = default)
        {
            // The deletions are saved through SaveScopedChangesAsync with its own data context
            // rather than the current DataContext.
            await SaveScopedChangesAsync(provider =>
            {
                var dataContext = provider.GetRequiredService<IDataContext>();
                foreach (var childRes in childResolutions)
                    dataContext.SetDeletedState(childRes);
                return Task.CompletedTask;
            }, context =>
            {
                // CustomArgumentPrjDocSkipLogic is added as well, so the nested save carries both
                // arguments.
                context.AddArgument(new CustomArgumentDeleteChildren());
                context.AddArgument(new CustomArgumentPrjDocSkipLogic());
            }, cancellationToken); // При удалении резолюции проекта резолюции не будут обрабатываться дальше.
        }

        private async Task UpdateChildResolutionsAsync(IEnumerable<IResolution> resolutions, IEnumerable<IResolution> childResolutions, long maxWeight, long layer, CancellationToken cancellationToken = default)
        {
            // An empty level ends the recursion started by the delete branch.
            if (!childResolutions.Any())
                return;
            foreach (var childRes in childResolutions)
            {
                // Each child is saved in its own scoped save, so one child's change is written
                // before the next is handled.
                await SaveScopedChangesAsync(provider =>
                {
                    // EnsureTracked attaches the untracked child to the scoped context before its
                    // fields are changed.
                    provider.GetRequiredService<IDataContext>().EnsureTracked(childRes); // Резолюция может быть в обработке, потому что была обработана другая резолюция в рамках одного GraphQL запроса, нужно проверить состояние перед добавлением.
                    // Only direct children of the deleted resolution get a new parent and weight;
                    // deeper levels only get a new Layer. Example: deleting a layer-2 resolution
                    // whose siblings reach weight 4 moves its children of weights 1 and 2 to the
                    // grandparent with weights 5 and 6 at layer 2.
                    if (childRes.IsnParentResolution == Resolution.IsnResolution)
                    {
                        childRes.IsnParentResolution = Resolution.IsnParentResolution;
                        childRes.Weight = ++maxWeight;
                    }
                    childRes.Layer = layer;
                    return Task.CompletedTask;
                }, context =>
                {
                    context.AddArgument(new CustomArgumentPrjDocSkipLogic());
                }, cancellationToken);
            }

            // The next level is every resolution whose parent is in the current level, read from
            // the untracked list loaded before the changes.
            var smallerResolutions = resolutions.Where(r => childResolutions.Any(pr => r.IsnParentResolution == pr.IsnResolution)).ToArray();
            // maxWeight is -1 here because deeper levels keep their parent and weight; only layer
            // grows.
            await UpdateChildResolutionsAsync(resolutions, smallerResolutions, maxWeight: -1, layer: layer + 1, cancellationToken);
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // After a delete, unless skip logic was requested, the card is re-saved in "full" mode
            // for the current card and cabinet from the view context.
            if (ResolutionState == EntityState.Deleted && !Context.ContainsKey<CustomArgumentPrjDocSkipLogic>())
            {
                await DataContextHelper.RcSaveAsync(DocRc, DeloContext.ViewContext.CurrentCardDue, DeloContext.ViewContext.CurrentCabIsn, "full", cancellationToken);
            }

            if (ResolutionState == EntityState.Added)
            {
                // A newly added repeated resolution becomes the active one of the resolution it
                // repeats.
                if (Resolution.IsnRepeatRes != null)
                {
                    var repeatRes = await DataContextHelper.GetEntityFromReferenceAsync(Resolution, p => p.RepeatRes, cancellationToken);
                    if (repeatRes != null)
                    {
                        // The link is changed only when it already points to another resolution; a
                        // null IsnActiveResolution is left as it is.
                        if (repeatRes.IsnActiveResolution != null && repeatRes.IsnActiveResolution != Resolution.IsnResolution)
                        {
                            // The loaded resolution must be tracked before its change can be
                            // saved.
                            DataContext.EnsureTracked(repeatRes);
                            repeatRes.IsnActiveResolution = Resolution.IsnResolution;
                            await DataContext.SaveChangesAsync(cancellationToken);
                        }
                    }
                }
            }

            // The cascade runs before ResolutionSaveAsync so the numbering step sees the updated
            // children.
            await PlanDateCascadeChangeAsync(cancellationToken);
            await ResolutionSaveAsync(cancellationToken); // Нумерация и прочие возможные действия.

            await SaveSstuForResolutionReverseAsync(cancellationToken);
        }

        private async Task PlanDateCascadeChangeAsync(CancellationToken cancellationToken = default)
        {
            // Only items and ordinary resolutions pass their plan date down; projects return at
            // once.
            if (!Resolution.IsItem() && !Resolution.IsResolution())
                return;

            // Only an update that set PlanDate to a different non-null value cascades; clearing
            // the date does not.
            if (ResolutionState != EntityState.Modified || (OriginalResolution.PlanDate == Resolution.PlanDate || Resolution.PlanDate == null))
                return;

            // Direct children being deleted in this save, children of another document and a self
            // reference are left out.
            var childResolutions = (await DataContextHelper.GetCollectionAsync(Resolution, p => p.ChildResolutions, cancellationToken))
                .Where(p => DataContext.Entry(p).State != EntityState.Deleted && p.IsnRefDoc == Resolution.IsnRefDoc && p.IsnResolution != Resolution.IsnResolution).ToList();

            bool needSave = false;

            foreach (var res in childResolutions)
            {
                // Children failing the cascade rules keep their own plan date.
                if (!await CheckPlanDateCascadeConditionsAsync(res, cancellationToken))
                    continue;

                if (!needSave)
                    needSave = true;

                // The child may be untracked, so it is attached before its dates are changed.
                DataContext.EnsureTracked(res);

                // A prolongation record is written only when the child already had a plan date and
                // its document group allows prolongation; otherwise the date is just overwritten.
                if (res.PlanDate != null && await CheckIfDocGroupResProlonActiveAsync(res, cancellationToken))
                {
                    // The record stores the child's old plan date and the parent's new one, linked
                    // to the child through IsnResolution and its Prolongations collection.
                    var prol = DataContext.CreateProlongation();
                    prol.IsnResolution = (long)res.IsnResolution;
                    prol.IsnProlongationReason = 6; // Вышестоящая резолюция
                    prol.PrevPlanDate = (DateTime)res.PlanDate;
                    prol.PlanDate = (DateTime)Resolution.PlanDate;

                    DataContext.SetAddedState(prol);
                    res.Prolongations.Add(prol);
                }

                // PlanDate and InterimDate both take the parent's new plan date.
                res.PlanDate = Resolution.PlanDate;
                res.InterimDate = Resolution.PlanDate;
            }

            // Новый контекст необходим, чтобы не сохранялись остальные изменения в DbContext (мало ли какие ошибки возникнут).
            if (needSave)
                await SaveChangesAsync(context => context.AddArgument(new CustomArgumentSkipResolutionChanging()), cancellationToken);
        }

        /// <summary>
        /// Проверяет условия каскадного изменения планового срока резолюции.
        /// </summary>
        /// <param name="res"></param>
        private async Task<bool> CheckPlanDateCascadeConditionsAsync(IResolution res, CancellationToken cancellationToken = default)
        {
            // Базовые проверки.
            if (!res.IsResolution() && !res.IsResProject())
                return false;

            // Резолюция включена в каскадное продление срока.
            if (res.CascadeExtension != 1)
                return false;

            // Резолюция не была исполнена.
            if (res.FactDate != null)
                return false;

            // True when the child has no category or its category's PlanProtected is not 1; when
            // false the child is never changed.
            bool categoryCondition = false;

            // Категория резолюции продлевается исполнителем.
            if (res.IsnCategory == null || (await Cache.GetOrCreateTableAsync<IResolutionCategoryCl>(cancellationToken)).Single(p => p.IsnLclassif == res.IsnCategory).PlanProtected != 1)
                categoryCondition = true;

            // Существует ответ на поручение.
            if ((await DataContextHelper.GetCollectionAsync(res, p => p.Replies, cancellationToken)).Any(p => p.ReplyDate != null && DataContext.Entry(p).State != EntityState.Added))
            {
                // A child with a reply needs the category condition; then it is changed when reply
                // protection is off, or else when its document group allows prolongation.
                if (!categoryCondition)
                    return false;

                // Изменение планового срока поручения защищено.
                if (!SysParms.ResolutionReplyProtected())
                    return true;

                // Срок резолюции разрешается корректировать согласно свойству «Продление резолюции здесь» карточки группы документов.
                return await CheckIfDocGroupResProlonActiveAsync(res, cancellationToken);
            }
            else
            {
                // Without a reply the category condition alone decides.
                if (categoryCondition) // Вышестоящая резолюция.
                    return true;
            }

            return false;
        }

        private async Task<bool> CheckIfDocGroupResProlonActiveAsync(IResolution res, CancellationToken cancellationToken = default)
        {
            // The child's own card and document group are read, so children are checked against
            // their own group setting.
            var docRc = await DataContextHelper.GetEntityFromReferenceAsync(res, p => p.DocRc, cancellationToken);
            var docGroupRc = await DataContextHelper.GetDocgroupAsync(docRc.DueDocgroup, cancellationToken);
            // Only ResProlongation equal to 1 counts as allowed; any other value, including null,
            // gives false.
            if (docGroupRc.DocgroupCl.ResProlongation == 1)
                return true;

            return false;
        }
    }
}

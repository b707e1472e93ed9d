/*
 * Enforces the rules for reminders stored against a resolution reply. ApplyPreLogicAsync loads the
 * reminder's Reply and, through it, the owning resolution, which the later steps need.
 * CheckRightsAsync runs the shared resolution checks first, then reminder-specific checks that
 * depend on the entry state and the resolution kind. ApplyPostLogicAsync draws keys for new
 * reminders from the resolution sequence, refuses deletes and saves the Sstu data of the
 * resolution. ApplyLogicReverseAsync saves the resolution and then reverses that data. Reminder
 * and Reply are shared fields filled in pre-logic.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Класс предоставляет внутреннюю бизнес-логику при работе с напоминаниями (Reminder).
    /// </summary>
    public class ReminderMutationLogic : BasePrjDocMutationLogic
    {
        /// <summary>
        /// Set in ApplyPreLogicAsync and read by the rights and post-logic steps.
        /// </summary>
        protected IReminder Reminder;
        protected IReply Reply;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ReminderMutationLogic"/>.
        /// </summary>
        /// <param name="provider">Провайдер запросов для инъекции.</param>
        /// <param name="context">Данные промежуточного обработчика для извлечения общих данных запроса.</param>
        public ReminderMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <inheritdoc />
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            Reminder = (IReminder)entityEntry.Entity;
            var reply = await DataContextHelper.GetEntityFromReferenceAsync<IReminder, IReply>(Reminder, p => p.Reply, cancellationToken);

            Reply = reply;

            await InitResolutionFromReferenceAsync("Resolution", Reply, cancellationToken);
        }

        private async Task CheckBaseRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // No reminder rights are checked once the resolution or the reply is being deleted in
            // the same save.
            if (ResolutionEntry.State == EntityState.Deleted)
            {
                return;
            }

            if (DataContext.Entry(Reply).State == EntityState.Deleted)
            {
                return;
            }

            if (entityEntry.State == EntityState.Added)
            {
                // This key, paired with the resolution, marks the check as done in DeloContext. A
                // second reminder added under the same resolution finds the state already set and
                // skips the author and controller checks.
                var checkKey = $"{nameof(ReminderMutationLogic)}_CheckBaseRightsAsync";

                if (DeloContext.GetLogicState(checkKey, Resolution) == LogicState.NotSet)
                {
                    // For a Task resolution the user must be its author or its controller; failing
                    // both raises an error that names both rights.
                    if (Resolution.KindResolution == ResolutionKind.Task && !await ResolutionSecurityService.IsResAuthorAsync(cancellationToken) && !await ResolutionSecurityService.IsControllerAsync(cancellationToken))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE", AbsoluteRightNames.AddResolution, AbsoluteRightNames.ControlResolution);
                    }

                    if (Resolution.KindResolution == ResolutionKind.Registration)
                    {
                        // For a Registration resolution, AcceptControl equal to 1 requires the
                        // controller role, and any other value requires CanEditInReg rights on the
                        // card.
                        if (Resolution.AcceptControl == 1)
                        {
                            if (!await ResolutionSecurityService.IsControllerAsync(cancellationToken))
                            {
                                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ControlResolution);
                            }
                        }
                        else
                        {
                            if (!await DocRcSecurityService.CanEditInRegAsync(cancellationToken))
                            {
                                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.EditRc);
                            }
                        }
                    }

                    // The state is set only after all checks pass, so a failed check leaves it
                    // unset and the check runs again next time.
                    DeloContext.SetLogicState(checkKey, Resolution, LogicState.StraightPassed);
                }
            }
            else if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged("ReadDate", "ReadWho"))
            {
                // Edits that touch ReadDate or ReadWho need the right to reply to this Reply;
                // other modifications pass without a reminder-specific check.
                if (!await ResolutionSecurityService.CanReplyAsync(Reply, cancellationToken))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ExecResolution);
                }
            }
        }

        /// <inheritdoc />
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            await CheckBaseResolutionRightsAsync(cancellationToken);

            await CheckBaseRightsAsync(entityEntry, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Так как напоминаение имеет тип Резолюция, то для добавляемого напоминания "создается" резолюция, осуществляется запрос в таблицу seq_resolution
            if (entityEntry.State == EntityState.Added)
            {
                Reminder.IsnReminder = await DataContextHelper.GetSeqAsync("seq_resolution", cancellationToken);
            }

            // Напоминание нельзя удалять, т.к он хранится в БД в таблице resolution, и при удалении нарушается логика работы напоминаний. 
            // Поэтому запрещаем удаление.
            if (entityEntry.State == EntityState.Deleted)
            {
                // The exception ends post-logic here, so deletes never reach
                // SaveSstuForResolutionAsync.
                throw new InvalidOperationException(SystemErrors.REMINDER_NO_DELETE);
            }

            await SaveSstuForResolutionAsync(cancellationToken);
        }

        /// <inheritdoc />
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // In the reverse pass the resolution is saved before its Sstu data.
            await ResolutionSaveAsync(cancellationToken);
            await SaveSstuForResolutionReverseAsync(cancellationToken);
        }
    }
}

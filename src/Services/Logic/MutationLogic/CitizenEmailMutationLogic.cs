/*
 * Validates and normalises a citizen's e-mail row during a save, and keeps the citizen's own EMail
 * field in step with the row whose Ordernum is 1. ApplyPreLogicAsync captures the email entity and
 * loads its citizen into the two fields. CheckRightsAsync, ApplyPostLogicAsync and
 * ApplyLogicReverseAsync all dereference those fields, so pre logic has to run before them. Post
 * logic trims and validates the address, or drops an entirely empty row from the save. Reverse
 * logic copies the primary address onto the citizen, or on delete takes the next row's address,
 * and then saves at once.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class CitizenEmailMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Email row being saved, set in ApplyPreLogicAsync.
        /// </summary>
        private ICitizenEmail _citizenEmail;
        /// <summary>
        /// Owner of the email row, loaded through the Citizen reference in ApplyPreLogicAsync.
        /// </summary>
        private ICitizen _citizen;

        public CitizenEmailMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // EditCitizen is a flag right rather than a yes/no: '1' grants editing of every field,
            // '2' a restricted edit, and any other value grants neither.
            var allowedEditAll = User.HasTechRight(TechRightDelo.Citizens);
            var allowedAdd = User.HasDeloRight(AbsoluteRightDelo.AddCitizen);
            var allowedEdit = User.GetDeloRightFlag(AbsoluteRightDelo.EditCitizen) == '1';
            var isAllowedAddOrEditAsIndex = false;
            var restrictedEdit = User.GetDeloRightFlag(AbsoluteRightDelo.EditCitizen) == '2';

            // When the citizen itself is being added or deleted, its email rows pass without any
            // check here.
            if (DataContext.Entry(_citizen).State.IsAddOrDelete())
                return Task.CompletedTask;

            //Если у пользователя разрешено редактирование по всем полям правом "Разрешено добавлять человек" и созданных им, 
            //то пользовател может редактировать созданные им сущности, если это отмечено в параметрах оперделовода.
            if (!allowedEdit && allowedAdd)
            {
                // Without the edit flag, the add right is enough only for citizens this user both
                // created and last updated; InsWho = UserId with UpdWho set to another user leaves
                // the flag false.
                if (_citizen.InsWho == UserId && _citizen.UpdWho == UserId)
                    isAllowedAddOrEditAsIndex = true;
            }

            if (!allowedEditAll && !allowedEdit && !isAllowedAddOrEditAsIndex)
            {
                // With no full, own-record or restricted right, any change is refused.
                if (!restrictedEdit)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CITIZEN_NO_EDIT_RIGHT");

                // With only the restricted flag the change is not refused outright; the entry and
                // the narrower error go to ClassifHelper.CheckForNotEmptyChanging instead.
                var exception = ErrorHelper.CommonBusinessError<BusinessLogicException>("CITIZEN_NO_EDIT_RIGHT_ALL_FIELDS");
                ClassifHelper.CheckForNotEmptyChanging(entityEntry, exception);
            }

            return Task.CompletedTask;
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Entities of any other type leave both fields unchanged.
            if (entityEntry.Entity is not ICitizenEmail citizenEmail)
                return;

            _citizenEmail = citizenEmail;
            _citizen = await DataContextHelper.GetEntityFromReferenceAsync(_citizenEmail, p => p.Citizen, cancellationToken);

            // Keeps the row's state and its original and current values in Entries, so
            // ApplyLogicReverseAsync can see the state the row was saved with even after post
            // logic changes the entry.
            Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues));
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State.IsAddOrUpdate())
            {
                _citizenEmail.Email = _citizenEmail.Email?.Trim();

                if (string.IsNullOrEmpty(_citizenEmail.Email) && string.IsNullOrEmpty(_citizenEmail.Note))
                {
                    // A row with neither an address nor a note is taken out of the save instead of
                    // failing it.
                    entityEntry.State = EntityState.Detached;
                    return;
                }

                // A note alone is not enough: once anything is filled in, the address is required.
                if (string.IsNullOrEmpty(_citizenEmail.Email))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("EMAIL_MISSING");
                }

                if (!StringExtensions.CheckEmailFormat(_citizenEmail.Email))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("EMAIL_WRONG_FORMAT");

                if (await DataContextHelper.EntityHasDoubleValueCaseInsensitiveAsync<ICitizenEmail>(entityEntry,
                        cancellationToken, new[] { "IsnCitizen", "Email" }))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CITIZEN_EMAIL_ALREADY_EXISTS");
                }
            }
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            var citizenEmail = Entries.SingleOrDefault(p => p.IsBase);

            // Only the row with Ordernum 1 is mirrored onto the citizen; changes to other rows
            // stop here without saving.
            if (_citizenEmail.Ordernum != 1)
                return;

            // Makes sure the citizen is tracked so that the EMail assignment below is written by
            // the save.
            DataContext.EnsureTracked(_citizen);

            // A row dropped from the save in post logic leaves the citizen's address as it is.
            if (citizenEmail.State.IsAddOrUpdate() && DataContext.Entry(_citizenEmail).State != EntityState.Detached)
                _citizen.EMail = _citizenEmail.Email;
            else if (citizenEmail.State == EntityState.Deleted)
            {
                // Picks the remaining row with the lowest Ordernum as the new primary: for rows
                // ordered 1, 2, 3, deleting row 1 copies row 2's address. AsNoTracking keeps this
                // read from adding entities to the context.
                var nextPrimaryEmail = await DataContext.CitizenEmails
                    .Where(ce => ce.IsnCitizen == _citizenEmail.IsnCitizen &&
                                 ce.IsnCitizenEmail != _citizenEmail.IsnCitizenEmail)
                    .OrderBy(ce => ce.Ordernum).AsNoTracking().FirstOrDefaultAsync(cancellationToken);
                // With no other rows left, the citizen's address is cleared.
                if (nextPrimaryEmail != null)
                    _citizen.EMail = nextPrimaryEmail.Email;
                else
                    _citizen.EMail = null;
            }

            //Нужно сохранить изменения в БД, так как при удалении/редактировании/добавлении записи ICitizenEmail
            //обратный логик ICitizen читает данные из БД
            await SaveChangesAsync(cancellationToken: cancellationToken);
        }
    }
}

/*
 * Decides what a user may do with user audit files: adding, deleting, editing content, description
 * or lock flag, signing and checking signatures are refused, while reading and copying are allowed
 * to a security administrator or to a holder of the Users technical right. The Inner overrides are
 * the hooks of RefFileSecurityServiceBase, and the current user is read from
 * DataContextHelperService on each access. CheckAnotherUserRights is a separate, throwing check
 * for actions on other users.
 */
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using System.Diagnostics.CodeAnalysis;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Extensions;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// Сервис доступа к файлам аудита пользователей.
    /// </summary>
    public class UserAuditSecurityService : RefFileSecurityServiceBase
    {
        private readonly IUserAudit _userAudit;
        private readonly UserRightsHelperService _userRightsHelper;
        /// <summary>
        /// Also passed to the base constructor; kept here because the User property reads the
        /// current user from it.
        /// </summary>
        private readonly DataContextHelperService _dataContextHelper;

        /// <summary>
        /// Пользователь, от имени которого работает сервис.
        /// </summary>
        private User User => _dataContextHelper.User;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="dataContextHelper">Хелпер по данным пользователя.</param>
        /// <param name="userRightsHelper">Хелпер по правам пользователя.</param>
        /// <param name="userAudit">Аудит пользователя.</param>
        public UserAuditSecurityService(DataContextHelperService dataContextHelper, UserRightsHelperService userRightsHelper, IUserAudit userAudit)
                                            : base(dataContextHelper)
        {
            _userRightsHelper = userRightsHelper;
            _userAudit = userAudit;
            _dataContextHelper = dataContextHelper;
        }

        /// <inheritdoc />
        protected override Task<bool> CanAddFileInnerAsync([DisallowNull] string category, CancellationToken cancellationToken = default)
        {
            // Returns an already completed false result without inspecting the category, so no
            // audit file can be added through this service.
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanReadFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // The security-administrator check is awaited first; when it returns true, ||
            // short-circuits and the Users technical right is not consulted, so either right alone
            // is enough.
            return await _userRightsHelper.HasSecurityAdminAsync(cancellationToken) || User.HasTechRight(TechRightDelo.Users);
        }

        /// <inheritdoc />
        protected override Task<bool> CanDeleteFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        protected override Task<bool> CanCopyFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // Copy goes through the public CanReadFileAsync rather than the inner read override,
            // so the copy decision is tied to the read decision.
            return CanReadFileAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileContentInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // Content, description and lock-flag edits are all refused, like signing and signature
            // checks below, whatever the file or user.
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileDescriptionInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileLockFlagInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        protected override Task<bool> CanSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        protected override Task<bool> CanCheckSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Проверяем возможность взаимодействия данного пользователя с другими
        /// </summary>
        /// <exception cref="BusinessLogicException"></exception>
        public void CheckAnotherUserRights()
        {
            // Any positive IsSecurAdm value grants access outright, skipping both rights checks
            // below.
            if (User.UserCl.IsSecurAdm > 0)
            {
                return;
            }

            // Admin is tested before the Users technical right, so a user lacking both gets the
            // NO_RIGHT error naming Admin, and only a user with Admin but without Users gets
            // CLASSIF_NO_RIGHT.
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                    "NO_RIGHT", AbsoluteRightNames.Admin);
            }

            // Passing requires both rights together; holding only one of them still throws.
            if (!User.HasTechRight(TechRightDelo.Users))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                    "CLASSIF_NO_RIGHT", TechRightNames.Users);
            }
        }
    }
}

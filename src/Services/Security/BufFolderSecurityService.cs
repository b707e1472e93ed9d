/*
 * Decides what the current user may do with files in the single buffer folder passed to the
 * constructor, answering the per-file checks that the base class routes to its Inner methods. Only
 * reading, copying and signature checking can be granted; adding, deleting, editing content,
 * description or lock flag, and signing are refused outright. The copy and signature-check answers
 * both go back through the base class's CanReadFileAsync, which ends in CanReadAsync. That read
 * right is computed once per instance and kept in _canReadRight.
 */
using System.Diagnostics.CodeAnalysis;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    public class BufFolderSecurityService : RefFileSecurityServiceBase
    {
        private readonly IBufFolder _bufFolder;
        private readonly IDataContext _dataContext;
        private readonly UserRightsHelperService _userRightsHelper;
        private readonly DataContextHelperService _dataContextHelper;

        /// <summary>
        /// Cached result of CanReadAsync. It stays null until the first call and then fixes the
        /// answer for this instance's folder and user.
        /// </summary>
        private bool? _canReadRight;
        private User User => _dataContextHelper.User;

        public BufFolderSecurityService(
            DataContextHelperService dataContextHelper,
            UserRightsHelperService userRightsHelper,
            IBufFolder bufFolder)
            : base(dataContextHelper)
        {
            _dataContext = dataContextHelper.DataContext;
            _userRightsHelper = userRightsHelper;
            _dataContextHelper = dataContextHelper;
            _bufFolder = bufFolder;
        }

        /// <summary>
        /// Проверка доступа к чтению папки
        /// </summary>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Возвращает true, если право есть</returns>
        public async Task<bool> CanReadAsync(CancellationToken cancellationToken = default)
        {
            if (_canReadRight != null)
            {
                return _canReadRight.Value;
            }

            // Only folders of kind Bkfi or BkfiP, or folders carrying one of these two exact
            // names, can be readable at all. Any other folder is denied before any right or
            // database lookup.
            if (_bufFolder.KindFolder != BufFolderKind.Bkfi &&
                _bufFolder.KindFolder != BufFolderKind.BkfiP &&
                _bufFolder.Name != "МЭДО входящие" &&
                _bufFolder.Name != "СМДО")
            {
                _canReadRight = false;
                return false;
            }

            // The BufCL tech right grants read on every qualifying folder without consulting the
            // per-user folder links.
            if (User.HasTechRight(TechRightDelo.BufCL))
            {
                _canReadRight = true;
                return true;
            }

            // A folder without an IsnFolder skips the query and is denied. Otherwise read is
            // granted only if a BufUserFolders row links this folder to the current user id.
            if (_bufFolder.IsnFolder != null && await _dataContext.BufUserFolders
                .Where(p => p.IsnFolder == _bufFolder.IsnFolder && p.IsnUser == User.UserId).AnyAsync(cancellationToken))
            {
                _canReadRight = true;
                return true;
            }

            _canReadRight = false;
            return false;
        }

        protected override Task<bool> CanAddFileInnerAsync([DisallowNull] string category, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// The file itself is not examined. Every file shares the folder's read right.
        /// </summary>
        protected override async Task<bool> CanReadFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken);
        }

        protected override Task<bool> CanDeleteFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        protected override Task<bool> CanCopyFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // Copying is allowed exactly when the base class's read check for the same file
            // passes.
            return CanReadFileAsync(refFile, cancellationToken);
        }

        protected override Task<bool> CanEditFileContentInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        protected override Task<bool> CanEditFileDescriptionInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        protected override Task<bool> CanEditFileLockFlagInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        protected override Task<bool> CanSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        protected override async Task<bool> CanCheckSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // A null or zero EdsCnt means there is nothing to verify, so this returns false
            // without asking the rights helper. For example, with EdsCnt 2 on a readable folder,
            // the answer is whatever HasVerifyEdsAsync returns.
            if (await CanReadFileAsync(refFile, cancellationToken) && refFile.EdsCnt is > 0)
            {
                return await _userRightsHelper.HasVerifyEdsAsync(cancellationToken);
            }
            return false;
        }
    }
}

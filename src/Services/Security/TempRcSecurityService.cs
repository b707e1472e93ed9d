/*
 * Answers the inner permission checks behind RefFileSecurityServiceBase for files attached to the
 * injected temp rc object. Reading depends only on whether the current user created that object
 * (InsWho). Copying and editing content or description reuse the public CanReadFileAsync, so they
 * follow the read rule. Adding is always allowed, while deleting, changing the lock flag and
 * signing are always refused. Checking signatures needs read access, at least one signature and
 * the verify right.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// Сервис работы с правами доступа к файлам, присоединенным к временному рабочему столу
    /// </summary>
    public class TempRcSecurityService : RefFileSecurityServiceBase
    {
        private readonly ITempRc _tempRc;
        private readonly UserRightsHelperService _userRightsHelper;
        private readonly DataContextHelperService _dataContextHelper;

        /// <summary>
        /// Read from the data context helper on every access rather than stored at construction.
        /// </summary>
        private User User => _dataContextHelper.User;
        /// <summary>
        /// Конструктор
        /// </summary>
        public TempRcSecurityService(
            DataContextHelperService dataContextHelper,
            UserRightsHelperService userRightsHelper,
            ITempRc tempRc) : base(dataContextHelper)
        {
            _userRightsHelper = userRightsHelper;
            _tempRc = tempRc;
            _dataContextHelper = dataContextHelper;
        }

        /// <inheritdoc />
        protected override Task<bool> CanAddFileInnerAsync([DisallowNull] string category, CancellationToken cancellationToken = default)
        {
            // The category is ignored, so any category may be added.
            return Task.FromResult(true);
        }

        /// <inheritdoc />
        protected override Task<bool> CanReadFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // The file argument is not consulted, so every file of this object gets the same
            // answer: UserId 7 with InsWho 7 gives true, and UserId 7 with InsWho 8 gives false.
            return Task.FromResult(User.UserId == _tempRc.InsWho);
        }

        /// <inheritdoc />
        protected override Task<bool> CanDeleteFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        protected override Task<bool> CanCopyFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // Goes through the public read check rather than the inner one, so whatever the base
            // applies to reading also governs copying.
            return CanReadFileAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileContentInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return CanReadFileAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileDescriptionInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return CanReadFileAsync(refFile, cancellationToken);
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
        protected override async Task<bool> CanCheckSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // EdsCnt is nullable, and "is > 0" treats null the same as zero, so both fail.
            bool result = await CanReadFileAsync(refFile, cancellationToken) &&
                          refFile.EdsCnt is > 0;

            // The rights lookup only runs once the read and signature-count checks have passed.
            if (result)
            {
                result = await _userRightsHelper.HasVerifyEdsAsync(cancellationToken);
            }

            return result;
        }
    }
}

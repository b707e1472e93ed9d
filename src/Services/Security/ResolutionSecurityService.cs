using System.Diagnostics.CodeAnalysis;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// What the user may do with one resolution of a card.
    /// </summary>
    public class ResolutionSecurityService : RefFileSecurityServiceBase
    {
        /// <summary>
        /// Owner kind of resolution files for the file security check.
        /// </summary>
        private const long ResolutionKindObj = 4;

        private readonly DataContextHelperService _dataContextHelper;
        private readonly UserRightsHelperService _userRightsHelper;
        private readonly DocRcSecurityService _docRcSecurity;
        private readonly IResolution _resolution;

        private bool? _canRead;

        private User User => _dataContextHelper.User;

        public ResolutionSecurityService(DataContextHelperService dataContextHelper, UserRightsHelperService userRightsHelper,
            DocRcSecurityService docRcSecurity, IResolution resolution)
            : base(dataContextHelper)
        {
            _dataContextHelper = dataContextHelper;
            _userRightsHelper = userRightsHelper;
            _docRcSecurity = docRcSecurity;
            _resolution = resolution;
        }

        /// <summary>
        /// Reading the resolution: the card is readable and the resolution read view lists the
        /// resolution for the user (the rule of the resolution query checker); its author may read
        /// it as well.
        /// </summary>
        public async Task<bool> CanReadAsync(CancellationToken cancellationToken = default)
        {
            if (_canRead.HasValue)
            {
                return _canRead.Value;
            }

            if (!await _docRcSecurity.CanReadAsync(cancellationToken))
            {
                _canRead = false;
                return false;
            }

            var userId = User.UserId;
            var isnResolution = _resolution.IsnResolution;
            _canRead = await _dataContextHelper.DataContext.ResolutionReadShortViews
                           .AnyAsync(v => v.IsnLclassif == userId && v.IsnResolution == isnResolution, cancellationToken)
                       || await IsResAuthorAsync(cancellationToken);
            return _canRead.Value;
        }

        /// <summary>
        /// The user may write resolutions on behalf of the resolution's author (AddResolution for
        /// its department, or AddResolutionIsUnlim for every department).
        /// </summary>
        public Task<bool> IsResAuthorAsync(CancellationToken cancellationToken = default)
        {
            if (User.HasDeloRight(AbsoluteRightDelo.AddResolution) && User.HasDeloRight(AbsoluteRightDelo.AddResolutionIsUnlim))
            {
                return Task.FromResult(true);
            }
            return _userRightsHelper.HasDeloRightForAsync(AbsoluteRightDelo.AddResolution, _resolution.Due, cancellationToken);
        }

        /// <summary>
        /// The user may write draft resolutions on behalf of the resolution's author
        /// (AddResolutionProject for its department, or AddResolutionProjectIsUnlim).
        /// </summary>
        public Task<bool> IsResProjectAuthorAsync(CancellationToken cancellationToken = default)
        {
            if (User.HasDeloRight(AbsoluteRightDelo.AddResolutionProject) && User.HasDeloRight(AbsoluteRightDelo.AddResolutionProjectIsUnlim))
            {
                return Task.FromResult(true);
            }
            return _userRightsHelper.HasDeloRightForAsync(AbsoluteRightDelo.AddResolutionProject, _resolution.Due, cancellationToken);
        }

        /// <summary>
        /// As <see cref="IsResProjectAuthorAsync(CancellationToken)"/>, and the right is held with
        /// the given flag (for example '2': the draft may also be sent).
        /// </summary>
        public async Task<bool> IsResProjectAuthorAsync(char flag, CancellationToken cancellationToken = default)
        {
            return User.GetDeloRightFlag(AbsoluteRightDelo.AddResolutionProject) == flag
                && await IsResProjectAuthorAsync(cancellationToken);
        }

        /// <summary>
        /// The user may control the resolution: ControlResolution for the controller's department
        /// (for the author's department when no controller is set).
        /// </summary>
        public Task<bool> IsControllerAsync(CancellationToken cancellationToken = default)
        {
            var due = !string.IsNullOrEmpty(_resolution.DueController) ? _resolution.DueController : _resolution.Due;
            return _userRightsHelper.HasDeloRightForAsync(AbsoluteRightDelo.ControlResolution, due, cancellationToken);
        }

        /// <summary>
        /// The user may report on the reply (fill in its report, or mark a reminder read):
        /// ExecResolution for the department of the reply's executor.
        /// </summary>
        public Task<bool> CanReplyAsync(IReply reply, CancellationToken cancellationToken = default)
        {
            return _userRightsHelper.HasDeloRightForAsync(AbsoluteRightDelo.ExecResolution, reply.Due, cancellationToken);
        }

        private async Task<bool> IsAnyAuthorAsync(CancellationToken cancellationToken)
        {
            return await IsResAuthorAsync(cancellationToken) || await IsResProjectAuthorAsync(cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanAddFileInnerAsync([DisallowNull] string category, CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken) && await IsAnyAuthorAsync(cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanReadFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasFileSecurAccessAsync(refFile, _resolution.IsnResolution, ResolutionKindObj, null, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanDeleteFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return !IsLockedByOther(refFile)
                && await CanReadFileAsync(refFile, cancellationToken)
                && await IsAnyAuthorAsync(cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanCopyFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return CanReadFileAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileContentInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return CanDeleteFileInnerAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileDescriptionInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return CanDeleteFileInnerAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileLockFlagInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return CanDeleteFileInnerAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return await CanReadFileAsync(refFile, cancellationToken)
                && await _userRightsHelper.HasAddEdsAsync(cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanCheckSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return await CanReadFileAsync(refFile, cancellationToken)
                && refFile.EdsCnt is > 0
                && await _userRightsHelper.HasVerifyEdsAsync(cancellationToken);
        }
    }
}

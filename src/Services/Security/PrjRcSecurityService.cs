using System.Diagnostics.CodeAnalysis;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// What the user may do with one project.
    /// </summary>
    public partial class PrjRcSecurityService : RefFileSecurityServiceBase
    {
        /// <summary>
        /// Owner kind of project files for the file security check.
        /// </summary>
        private const long PrjKindObj = 7;

        private readonly DataContextHelperService _dataContextHelper;
        private readonly UserRightsHelperService _userRightsHelper;
        private readonly SysParmsCachingService _sysParmsCachingService;
        private readonly IPrjRc _prjRc;

        private bool? _canRead;
        private bool? _canExecProject;
        private bool? _canManageEndorse;
        private bool? _canManageSign;
        private bool? _canManageExec;

        private User User => _dataContextHelper.User;

        public PrjRcSecurityService(DataContextHelperService dataContextHelper, UserRightsHelperService userRightsHelper,
            SysParmsCachingService sysParmsCachingService, IPrjRc prjRc)
            : base(dataContextHelper)
        {
            _dataContextHelper = dataContextHelper;
            _userRightsHelper = userRightsHelper;
            _sysParmsCachingService = sysParmsCachingService;
            _prjRc = prjRc;
        }

        /// <summary>
        /// Reading the project: the project read view lists it for the user (the rule of the
        /// project query checker).
        /// </summary>
        public async Task<bool> CanReadAsync(CancellationToken cancellationToken = default)
        {
            if (_canRead.HasValue)
            {
                return _canRead.Value;
            }

            var userId = User.UserId;
            var isnPrj = _prjRc.IsnPrj;
            _canRead = await _dataContextHelper.DataContext.PrjRcReadViews
                .AnyAsync(v => v.IsnPrj == isnPrj && v.IsnLclassif == userId, cancellationToken);
            return _canRead.Value;
        }

        /// <summary>
        /// Registering the project by a user who takes no part in it: the registration rule of the
        /// project query checker (a current version at stage 7 or 8 in a docgroup where the user's
        /// card may register, within the securlevel and signer limits of the system parameters).
        /// </summary>
        public async Task<bool> CanRegisterNotFigurantAsync(CancellationToken cancellationToken = default)
        {
            var dataContext = _dataContextHelper.DataContext;
            var searchExpr = await PrjQueryRightsChecker.RegPrjSearchExprAsync(dataContext, _sysParmsCachingService, User.UserId, cancellationToken);
            var isnPrj = _prjRc.IsnPrj;
            return await dataContext.PrjRcs
                .Where(p => p.IsnPrj == isnPrj)
                .Where(searchExpr)
                .AnyAsync(cancellationToken);
        }

        /// <summary>
        /// Working as an executor of the project: the user may read it and holds ExecProject for
        /// the department of one of its executors (the user's own department counts without a
        /// department list).
        /// </summary>
        public async Task<bool> CanExecProjectAsync(CancellationToken cancellationToken = default)
        {
            if (_canExecProject.HasValue)
            {
                return _canExecProject.Value;
            }

            _canExecProject = false;
            if (!User.HasDeloRight(AbsoluteRightDelo.ExecProject) || !await CanReadAsync(cancellationToken))
            {
                return false;
            }

            var isnPrj = _prjRc.IsnPrj;
            var executors = await _dataContextHelper.DataContext.PrjExecs.AsNoTracking()
                .Where(p => p.IsnPrj == isnPrj && p.IsExec == 1)
                .Select(p => p.DuePerson)
                .ToListAsync(cancellationToken);

            var ownDue = User.UserCl.DueDep;
            User.TryGetUserDepsHelper(AbsoluteRightDelo.ExecProject, out var helper);
            _canExecProject = executors.Any(due => !string.IsNullOrEmpty(due) &&
                (due == ownDue || (helper != null && helper.Any && helper.HasDueRight(due))));
            return _canExecProject.Value;
        }

        /// <summary>
        /// Working with the project (editing it and its rows): an executor of the project with the
        /// CanWorkWithPrj flag.
        /// </summary>
        public Task<bool> CanWorkWithPrjAsync(CancellationToken cancellationToken = default)
            => HasExecRowRightAsync(p => p.CanWorkWithPrj == 1, cancellationToken);

        /// <summary>
        /// Registering a document from the project: the user holds the right to register documents
        /// of the project's docgroup in one of the user's cards.
        /// </summary>
        public bool CanRegister()
        {
            return User.UserCardsByDue.Keys.Any(dueCard => User.HasCardRight(CardRightDelo.RegDoc, dueCard, _prjRc.DueDocgroup));
        }

        /// <summary>
        /// Managing the endorsement of the project (visas of other persons): working as an
        /// executor of the project (see <see cref="CanExecProjectAsync"/>) in an executor's row
        /// that may manage endorsement.
        /// </summary>
        public async Task<bool> CanManageEndorseAsync(CancellationToken cancellationToken = default)
        {
            _canManageEndorse ??= await HasExecRowRightAsync(p => p.CanManageEndorse == 1, cancellationToken);
            return _canManageEndorse.Value;
        }

        /// <summary>
        /// Managing the signing of the project (signatures of other persons): working as an
        /// executor of the project in an executor's row that may manage signing.
        /// </summary>
        public async Task<bool> CanManageSignAsync(CancellationToken cancellationToken = default)
        {
            _canManageSign ??= await HasExecRowRightAsync(p => p.CanManageSign == 1, cancellationToken);
            return _canManageSign.Value;
        }

        /// <summary>
        /// Managing the executors of the project (and the project's tasks): working as an
        /// executor of the project in an executor's row that may manage executors.
        /// </summary>
        public async Task<bool> CanManageExecAsync(CancellationToken cancellationToken = default)
        {
            _canManageExec ??= await HasExecRowRightAsync(p => p.CanManageExec == 1, cancellationToken);
            return _canManageExec.Value;
        }

        /// <summary>
        /// The user may read the project and holds ExecProject for the department of one of its
        /// executors whose row passes the filter (the user's own department counts without a
        /// department list).
        /// </summary>
        private async Task<bool> HasExecRowRightAsync(System.Linq.Expressions.Expression<Func<IPrjExec, bool>> rowFilter, CancellationToken cancellationToken)
        {
            if (!User.HasDeloRight(AbsoluteRightDelo.ExecProject) || !await CanReadAsync(cancellationToken))
            {
                return false;
            }

            var isnPrj = _prjRc.IsnPrj;
            var executors = await _dataContextHelper.DataContext.PrjExecs.AsNoTracking()
                .Where(p => p.IsnPrj == isnPrj && p.IsExec == 1)
                .Where(rowFilter)
                .Select(p => p.DuePerson)
                .ToListAsync(cancellationToken);

            var ownDue = User.UserCl.DueDep;
            User.TryGetUserDepsHelper(AbsoluteRightDelo.ExecProject, out var helper);
            return executors.Any(due => !string.IsNullOrEmpty(due) &&
                (due == ownDue || (helper != null && helper.Any && helper.HasDueRight(due))));
        }

        private Task<bool> HasFileAccessAsync(IRefFile refFile, CancellationToken cancellationToken)
        {
            return HasFileSecurAccessAsync(refFile, _prjRc.IsnPrj, PrjKindObj, _prjRc.DueDocgroup, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanAddFileInnerAsync([DisallowNull] string category, CancellationToken cancellationToken = default)
        {
            return CanExecProjectAsync(cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanReadFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasFileAccessAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanDeleteFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return !IsLockedByOther(refFile)
                && await CanReadFileAsync(refFile, cancellationToken)
                && await CanExecProjectAsync(cancellationToken);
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
        protected override async Task<bool> CanEditFileLockFlagInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // The holder of the lock may always release or renew it; anyone else needs the
            // executor's rights on the project and a file that no one else holds.
            if (refFile.LockFlag == 1 && refFile.IsnUserLock == User.UserId)
            {
                return await CanReadFileAsync(refFile, cancellationToken);
            }
            return !IsLockedByOther(refFile)
                && await CanReadFileAsync(refFile, cancellationToken)
                && await CanExecProjectAsync(cancellationToken);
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

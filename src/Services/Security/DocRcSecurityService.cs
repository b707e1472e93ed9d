using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Platform.DbDateTime;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// What the user may do with one registration card.
    /// </summary>
    public class DocRcSecurityService : RefFileSecurityServiceBase
    {
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly IDocRcSecurityServiceOverride _override;
        private readonly UserRightsHelperService _userRightsHelper;
        private readonly IDbDateTime _dbDateTime;
        private readonly IDocRc _docRc;

        private bool? _canRead;
        private string _dueCardReg;
        private bool _dueCardRegLoaded;

        private User User => _dataContextHelper.User;

        public DocRcSecurityService(IDataContext dataContext, DataContextHelperService dataContextHelper, IDocRcSecurityServiceOverride securityServiceOverride,
            UserRightsHelperService userRightsHelper, IDbDateTime dbDateTime, IDocRc docRc)
            : base(dataContextHelper)
        {
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _override = securityServiceOverride;
            _userRightsHelper = userRightsHelper;
            _dbDateTime = dbDateTime;
            _docRc = docRc;
        }

        /// <summary>
        /// The card the user works in: the one of the request, else the user's home card.
        /// </summary>
        private string CurrentCardDue =>
            !string.IsNullOrEmpty(_dataContextHelper.DeloContext?.ViewContext?.CurrentCardDue)
                ? _dataContextHelper.DeloContext.ViewContext.CurrentCardDue
                : User.HomeCard?.Due;

        /// <summary>
        /// The due of the card that registered the document (IsnCardReg), or null when unknown.
        /// </summary>
        private async Task<string> GetDueCardRegAsync(CancellationToken cancellationToken)
        {
            if (!_dueCardRegLoaded)
            {
                if (_docRc.IsnCardReg != null)
                {
                    var dep = await _dataContextHelper.GetDepartmentAsync(_docRc.IsnCardReg, cancellationToken);
                    _dueCardReg = dep?.Dep.DepartmentDue;
                }
                _dueCardRegLoaded = true;
            }
            return _dueCardReg;
        }

        /// <summary>
        /// The card right in the given card for the document's docgroup; flag '2' holds only in
        /// the card that registered the document.
        /// </summary>
        private async Task<bool> HasCardRightAsync(CardRightBase right, string dueCard, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(dueCard) || string.IsNullOrEmpty(_docRc.DueDocgroup))
            {
                return false;
            }
            var dueCardReg = await GetDueCardRegAsync(cancellationToken);
            return User.HasCardRight(right, dueCard, _docRc.DueDocgroup, dueCardReg);
        }

        /// <summary>
        /// Reading the card: the card read view lists it for the user (the rule of the card query
        /// checker). When the override refuses database access, a user who searches in all cards
        /// and holds the card's securlevel is allowed without asking the view.
        /// </summary>
        public async Task<bool> CanReadAsync(CancellationToken cancellationToken = default)
        {
            if (_canRead.HasValue)
            {
                return _canRead.Value;
            }

            if (!_override.NeedDbAccess &&
                User.HasDeloRight(AbsoluteRightDelo.SearchInAllCards) &&
                User.HasSecurAccess(_docRc.Securlevel ?? 0))
            {
                _canRead = true;
                return true;
            }

            var userId = User.UserId;
            var isnDoc = _docRc.IsnDoc;
            _canRead = await _dataContext.DocRcReadViews
                .AnyAsync(v => v.IsnLclassif == userId && v.IsnDoc == isnDoc, cancellationToken);
            return _canRead.Value;
        }

        /// <summary>
        /// Editing the card in the card the user works in (EditRc), which needs reading it first.
        /// </summary>
        public async Task<bool> CanEditInRegAsync(CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasCardRightAsync(CardRightDelo.EditRc, CurrentCardDue, cancellationToken);
        }

        /// <summary>
        /// Editing the card (EditRc) in the card the user works in, which needs reading it first.
        /// </summary>
        public Task<bool> CanEditAsync(CancellationToken cancellationToken = default)
            => CanEditAsync(CardRightDelo.EditRc, cancellationToken);

        /// <summary>
        /// Editing a part of the card that the given card right governs, in the card the user works
        /// in, which needs reading the card first.
        /// </summary>
        public async Task<bool> CanEditAsync(CardRightBase right, CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasCardRightAsync(right, CurrentCardDue, cancellationToken);
        }

        /// <summary>
        /// Editing a part of the card that the given card right governs, in the given card, which
        /// needs reading the card first.
        /// </summary>
        public async Task<bool> CanEditAsync(CardRightBase right, string dueCard, CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasCardRightAsync(right, dueCard, cancellationToken);
        }
        /// Acting on the card with the given card right from the card of the current view (the
        /// view context's card, else the user's home card), which needs reading the card first: the
        /// check of a group operation run from a list of cards.
        /// </summary>
        public Task<bool> CanEditVcModeAsync(CardRightBase right, CancellationToken cancellationToken = default)
            => CanEditAsync(right, cancellationToken);

        /// <summary>
        /// Forwarding the card to another card (ForwardRc) from the card the user works in, which
        /// needs reading the card first.
        /// </summary>
        public Task<bool> CanForwardAsync(CancellationToken cancellationToken = default)
            => CanEditAsync(CardRightDelo.ForwardRc, cancellationToken);

        /// <summary>
        /// Editing the registration itself: EditRc held in the card that registered the document.
        /// </summary>
        public async Task<bool> CanEditRegisterAsync(CancellationToken cancellationToken = default)
        {
            var dueCardReg = await GetDueCardRegAsync(cancellationToken);
            return await CanReadAsync(cancellationToken)
                && await HasCardRightAsync(CardRightDelo.EditRc, dueCardReg, cancellationToken);
        }

        /// <summary>
        /// Deleting the card: DelRc in the card the user works in, which needs reading it first.
        /// </summary>
        public async Task<bool> CanDeleteAsync(CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasCardRightAsync(CardRightDelo.DelRc, CurrentCardDue, cancellationToken);
        }

        /// <summary>
        /// Registering a new card of the card's docgroup (RegDoc) in the card the user works in.
        /// </summary>
        public bool CanRegister()
            => User.HasCardRight(CardRightDelo.RegDoc, CurrentCardDue, _docRc.DueDocgroup);

        /// <summary>
        /// Journaling the card's copies (ForwardRc) in the card the user works in, which needs
        /// reading the card first.
        /// </summary>
        public async Task<bool> CanJournalAsync(CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasCardRightAsync(CardRightDelo.ForwardRc, CurrentCardDue, cancellationToken);
        }

        /// <summary>
        /// Marking the card as sent (MarkSend) in the card the user works in.
        /// </summary>
        public bool CanMarkSend()
            => User.HasCardRight(CardRightDelo.MarkSend, CurrentCardDue, _docRc.DueDocgroup);

        /// <summary>
        /// Marking the card as sent (MarkSend) in the card the user works in, which needs reading
        /// the card first.
        /// </summary>
        public async Task<bool> CanMarkSendAsync(CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasCardRightAsync(CardRightDelo.MarkSend, CurrentCardDue, cancellationToken);
        }

        /// <summary>
        /// The request is made in the send view of this very card ("snd.ISN_DOC") and the user
        /// reads the card.
        /// </summary>
        public async Task<bool> VcModeSndCanReadAsync(string vcMode, CancellationToken cancellationToken = default)
        {
            const string code = "snd.";
            if (string.IsNullOrEmpty(vcMode) || !vcMode.StartsWith(code, StringComparison.OrdinalIgnoreCase)
                || !long.TryParse(vcMode[code.Length..], out var isnDoc) || isnDoc <= 0 || isnDoc != _docRc.IsnDoc)
            {
                return false;
            }

            return await CanReadAsync(cancellationToken);
        }

        /// <summary>
        /// Access to the card through its docgroup alone: the user's docgroup access entries allow
        /// the card's docgroup and the user holds the card's security level.
        /// </summary>
        public bool HasDocgroupSecurAccess()
            => !string.IsNullOrEmpty(_docRc.DueDocgroup)
               && User.HasDocgroupAccess(_docRc.DueDocgroup)
               && User.HasSecurAccess(_docRc.Securlevel ?? 0);

        /// <summary>
        /// The request is made in the agreement view of this very card ("acord:ISN_DOC").
        /// </summary>
        public bool VcModeAcordCanRead()
            => _dataContextHelper.DeloContext?.ViewContext is { } viewContext
               && viewContext.TryGetVcModeAcordValue(out var isnDoc) && isnDoc == _docRc.IsnDoc;

        /// <summary>
        /// The request is made in the repeat view of this very card ("repeat:ISN_DOC").
        /// </summary>
        public bool VcModeRepeatCanRead()
            => _dataContextHelper.DeloContext?.ViewContext is { } viewContext
               && viewContext.TryGetVcModeRepeatValue(out var isnDoc) && isnDoc == _docRc.IsnDoc;

        /// <summary>
        /// The file's own security against the card, kind of the card (1, 2 or 3).
        /// </summary>
        private Task<bool> HasFileAccessAsync(IRefFile refFile, CancellationToken cancellationToken)
        {
            return HasFileSecurAccessAsync(refFile, _docRc.IsnDoc, _docRc.KindDoc ?? 1, _docRc.DueDocgroup, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanAddFileInnerAsync([DisallowNull] string category, CancellationToken cancellationToken = default)
        {
            return await CanReadAsync(cancellationToken)
                && await HasCardRightAsync(CardRightDelo.AddFiles, CurrentCardDue, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanReadFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // Files of a readable card: in every card for ReadFileInAllCards, else by the ReadFiles
            // card right; then the file's own securlevel and access list.
            if (!await CanReadAsync(cancellationToken))
            {
                return false;
            }
            if (!User.HasDeloRight(AbsoluteRightDelo.ReadFileInAllCards) &&
                !await HasCardRightAsync(CardRightDelo.ReadFiles, CurrentCardDue, cancellationToken))
            {
                return false;
            }
            return await HasFileAccessAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanDeleteFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return !IsLockedByOther(refFile)
                && await CanReadFileAsync(refFile, cancellationToken)
                && await HasCardRightAsync(CardRightDelo.DelFiles, CurrentCardDue, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanCopyFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return CanReadFileAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanEditFileContentInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return !IsLockedByOther(refFile)
                && await CanReadFileAsync(refFile, cancellationToken)
                && await HasCardRightAsync(CardRightDelo.UpdFiles, CurrentCardDue, cancellationToken);
        }

        /// <inheritdoc />
        protected override Task<bool> CanEditFileDescriptionInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return CanEditFileContentInnerAsync(refFile, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task<bool> CanEditFileLockFlagInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            // Only the user holding the lock may change it; anyone who may update the file may
            // lock a free one.
            return !IsLockedByOther(refFile)
                && await CanReadFileAsync(refFile, cancellationToken)
                && await HasCardRightAsync(CardRightDelo.UpdFiles, CurrentCardDue, cancellationToken);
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

/*
 * Decides what the current user may do with one dossier, caching each answer for the life of the
 * instance. Owner and edit checks go through HasRightAsync: it requires the user's WorkWithDossier
 * helper, loads the dossier's ACL rows once, and looks for a row that grants the right and whose
 * department the helper accepts. Read access takes a separate path through a read view, keyed by
 * user id and dossier id. No cache is ever cleared, so later data changes are not seen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    public class DossierSecurityService
    {
        /// <summary>
        /// A key for ownership rather than a rights letter; HasRightAsync also accepts rows with
        /// OwnerFlag == 1 for it.
        /// </summary>
        private const string IsOwner = "Owner";

        /// <summary>
        /// Single-letter codes, matched as substrings of each ACL row's Rights string.
        /// </summary>
        public const string CanEditReq = "U";
        public const string CanEditDoc = "L";
        public const string CanEditAcl = "A";

        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly IDossier _dossier;
        private bool? _canReadRight;
        private List<IDosAcl> _dosAcls;

        private User User => _dataContextHelper.User;

        /// <summary>
        /// Keyed by right code. It also stores a false result that came from a missing helper.
        /// </summary>
        private readonly Dictionary<string, bool> _cacheRights = new Dictionary<string, bool>();

        public DossierSecurityService(DataContextHelperService dataContextHelper, IDossier dossier)
        {
            _dataContext = dataContextHelper.DataContext;
            _dataContextHelper = dataContextHelper;
            _dossier = dossier;
        }

        private async Task<bool> HasRightAsync(string right, CancellationToken cancellationToken = default)
        {
            if (_cacheRights.TryGetValue(right, out bool result))
            {
                return result;
            }

            // Without the helper, the denial is cached and no ACL rows are loaded.
            if (!User.TryGetUserDepsHelper(AbsoluteRightDelo.WorkWithDossier, out var helper))
            {
                _cacheRights.Add(right, false);
                return false;
            }

            await LoadDosAcls(cancellationToken);

            // Both conditions must hold on the same row. For right "L", rows {Rights "UL",
            // department rejected} and {Rights "A", department accepted} give false.
            result = _dosAcls
                .Where(p => (p.Rights.Contains(right) || (right == IsOwner && p.OwnerFlag == 1))
                            && helper.HasDueRightAcl(p.DueDep))
                .Any();

            _cacheRights.Add(right, result);

            return result;
        }

        public async Task<bool> IsOwnerAsync(CancellationToken cancellationToken = default)
        {
            return await HasRightAsync(IsOwner, cancellationToken);
        }

        public async Task<bool> CanEditDocsAsync(CancellationToken cancellationToken = default)
        {
            return await HasRightAsync(CanEditDoc, cancellationToken);
        }

        public async Task<bool> CanEditReqAsync(CancellationToken cancellationToken = default)
        {
            return await HasRightAsync(CanEditReq, cancellationToken);
        }

        public async Task<bool> CanEditAclAsync(CancellationToken cancellationToken = default)
        {
            return await HasRightAsync(CanEditAcl, cancellationToken);
        }

        public async Task<bool> CanReadAsync(CancellationToken cancellationToken = default)
        {
            if (_canReadRight.HasValue)
                return _canReadRight.Value;

            var canRead = await CanReadInnerAsync(cancellationToken);

            _canReadRight = canRead;

            return canRead;
        }

        private async Task LoadDosAcls(CancellationToken cancellationToken = default)
        {
            // Null means not loaded yet. A dossier with no ACL rows leaves an empty list, which
            // still counts as loaded.
            if (_dosAcls != null)
                return;

            var acls = await _dataContext.DosAcls
                .Where(p => p.IsnDossier == _dossier.IsnDossier)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            _dosAcls = acls;
        }

        private async Task<bool> CanReadInnerAsync(CancellationToken cancellationToken = default)
        {
            // Ignores the ACL rows entirely; IsnLclassif is compared against the user's id.
            if (!User.HasDeloRight(AbsoluteRightDelo.WorkWithDossier))
                return false;

            return await _dataContext.DossierReadViews
                .Where(v => v.IsnLclassif == User.UserId &&
                            v.IsnDossier == _dossier.IsnDossier)
                .AnyAsync(cancellationToken);
        }
    }
}

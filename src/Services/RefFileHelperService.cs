using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Fills one file of a record: its access list and signatures.
    /// </summary>
    public class RefFileHelperService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly IRefFile _refFile;

        public RefFileHelperService(IServiceProvider serviceProvider, IDataContext dataContext, DataContextHelperService dataContextHelper, IRefFile refFile)
        {
            _serviceProvider = serviceProvider;
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _refFile = refFile;
        }

        /// <summary>
        /// Adds the department to the file's access list, unless it is already there. The
        /// department must exist.
        /// </summary>
        public async Task<IRefFileAccess> AppendRefFileAccessAsync(string due, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(due))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("INVALID_DUE");
            }

            var existing = _refFile.RefFileAccesses.FirstOrDefault(p => p.DueDep == due);
            if (existing != null)
            {
                return existing;
            }

            var department = await _dataContextHelper.GetDepartmentAsync(due, cancellationToken);
            if (department == null)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("INVALID_DUE");
            }

            var access = _dataContext.CreateRefFileAccess();
            access.RefFile = _refFile;
            access.IsnRefFile = _refFile.IsnRefFile;
            access.DueDep = due;
            _refFile.RefFileAccesses.Add(access);
            _dataContext.SetAddedState(access);
            return access;
        }

        /// <summary>
        /// Gives the file the access list of the source file (the departments it lacks).
        /// </summary>
        public async Task CopyRefFileAccessesAsync(IRefFile source, CancellationToken cancellationToken = default)
        {
            var dues = await GetSourceAccessDuesAsync(source, cancellationToken);
            foreach (var due in dues)
            {
                await AppendRefFileAccessAsync(due, cancellationToken);
            }
        }

        /// <summary>
        /// The access list of a file: the rows loaded with it, else the saved rows.
        /// </summary>
        private async Task<List<string>> GetSourceAccessDuesAsync(IRefFile source, CancellationToken cancellationToken)
        {
            if (source.RefFileAccesses != null && source.RefFileAccesses.Any())
            {
                return source.RefFileAccesses.Select(p => p.DueDep).Distinct().ToList();
            }
            if (source.IsnRefFile <= 0)
            {
                return new List<string>();
            }
            var isnRefFile = source.IsnRefFile;
            return await _dataContext.RefFileAccesses.AsNoTracking()
                .Where(p => p.IsnRefFile == isnRefFile)
                .Select(p => p.DueDep)
                .Distinct()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Gives the file new signature records copied from the signatures of the source file,
        /// signature data included. On registration the copies lose the check results of the
        /// source (status and time), so they are checked again on the registered document; a
        /// restored version keeps them, its content being the same.
        /// </summary>
        public async Task CopyEdsListNewAsync(IRefFile source, MiddlewareContextBase context, bool isRegistration = true)
        {
            var isnRefFile = source.IsnRefFile;
            var edsList = await _dataContext.RefFileEds.AsNoTracking()
                .Where(p => p.IsnRefFile == isnRefFile)
                .OrderBy(p => p.IsnRefFileEds)
                .ToListAsync(context.CancellationToken);

            foreach (var eds in edsList)
            {
                var newEds = _dataContext.CreateRefFileEds();
                newEds.RefFile = _refFile;
                newEds.IsnRefFile = _refFile.IsnRefFile;
                newEds.IsnSignKind = eds.IsnSignKind;
                newEds.SigningDate = eds.SigningDate;
                newEds.IdCertificate = eds.IdCertificate;
                newEds.CertificateOwner = eds.CertificateOwner;
                newEds.DuePerson = eds.DuePerson;
                if (!isRegistration)
                {
                    newEds.EdsCertStatus = eds.EdsCertStatus;
                    newEds.EdsHashStatus = eds.EdsHashStatus;
                    newEds.EdsStatusTime = eds.EdsStatusTime;
                }
                newEds.EdsData.SetSource(eds.EdsData, context);
                _dataContext.SetAddedState(newEds);
            }
        }
    }
}

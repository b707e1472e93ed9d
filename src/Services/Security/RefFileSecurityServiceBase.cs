using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// What a user may do with the files of one owner; each owner kind answers the questions in its
    /// own service.
    /// </summary>
    public abstract class RefFileSecurityServiceBase
    {
        protected RefFileSecurityServiceBase(DataContextHelperService dataContextHelper)
        {
            DataContextHelper = dataContextHelper;
        }

        protected DataContextHelperService DataContextHelper { get; }

        protected abstract Task<bool> CanAddFileInnerAsync([DisallowNull] string category, CancellationToken cancellationToken = default);

        protected abstract Task<bool> CanReadFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default);

        protected abstract Task<bool> CanDeleteFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default);

        protected abstract Task<bool> CanCopyFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default);

        protected abstract Task<bool> CanEditFileContentInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default);

        protected abstract Task<bool> CanEditFileDescriptionInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default);

        protected abstract Task<bool> CanEditFileLockFlagInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default);

        protected abstract Task<bool> CanSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default);

        protected abstract Task<bool> CanCheckSignFileInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default);
    }
}

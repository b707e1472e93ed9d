using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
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

        /// <summary>
        /// Answers already given by this instance, per question and saved file key. Files not yet
        /// saved (key 0) are asked every time, because their fields may still change.
        /// </summary>
        private readonly Dictionary<(string question, long isnRefFile), bool> _answers = new();

        /// <summary>
        /// May the user add a file of the given category to the owner.
        /// </summary>
        public Task<bool> CanAddFileAsync([DisallowNull] string category, CancellationToken cancellationToken = default)
        {
            return CanAddFileInnerAsync(category, cancellationToken);
        }

        /// <summary>
        /// May the user read (open, download) the file.
        /// </summary>
        public Task<bool> CanReadFileAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return AskAsync(nameof(CanReadFileAsync), refFile, CanReadFileInnerAsync, cancellationToken);
        }

        /// <summary>
        /// May the user delete the file.
        /// </summary>
        public Task<bool> CanDeleteFileAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return AskAsync(nameof(CanDeleteFileAsync), refFile, CanDeleteFileInnerAsync, cancellationToken);
        }

        /// <summary>
        /// May the user put new contents in the file.
        /// </summary>
        public Task<bool> CanEditFileContentAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return AskAsync(nameof(CanEditFileContentAsync), refFile, CanEditFileContentInnerAsync, cancellationToken);
        }

        /// <summary>
        /// May the user change the description of the file.
        /// </summary>
        public Task<bool> CanEditFileDescriptionAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return AskAsync(nameof(CanEditFileDescriptionAsync), refFile, CanEditFileDescriptionInnerAsync, cancellationToken);
        }

        /// <summary>
        /// May the user copy the file (to another record, or as a new version).
        /// </summary>
        public Task<bool> CanCopyFileAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return AskAsync(nameof(CanCopyFileAsync), refFile, CanCopyFileInnerAsync, cancellationToken);
        }

        /// <summary>
        /// May the user set or clear the lock flag of the file.
        /// </summary>
        public Task<bool> CanEditFileLockFlagAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return AskAsync(nameof(CanEditFileLockFlagAsync), refFile, CanEditFileLockFlagInnerAsync, cancellationToken);
        }

        /// <summary>
        /// May the user sign the file (put or remove an electronic signature).
        /// </summary>
        public Task<bool> CanSignFileAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            return AskAsync(nameof(CanSignFileAsync), refFile, CanSignFileInnerAsync, cancellationToken);
        }

        /// <summary>
        /// A missing file is never allowed; otherwise the owner's answer, kept for saved files.
        /// </summary>
        private async Task<bool> AskAsync(string question, IRefFile refFile, Func<IRefFile, CancellationToken, Task<bool>> inner, CancellationToken cancellationToken)
        {
            if (refFile == null)
            {
                return false;
            }

            var key = (question, refFile.IsnRefFile);
            if (refFile.IsnRefFile > 0 && _answers.TryGetValue(key, out var known))
            {
                return known;
            }

            var result = await inner(refFile, cancellationToken);
            if (refFile.IsnRefFile > 0)
            {
                _answers[key] = result;
            }
            return result;
        }

        /// <summary>
        /// The file-level security check (securlevel, access mode and access list of the file)
        /// against the record that owns it; kindObj is the owner kind that
        /// <see cref="Extensions.DataContextHelperServiceExtensions.HasFileSecurAccessAsync"/> takes.
        /// </summary>
        protected async Task<bool> HasFileSecurAccessAsync(IRefFile refFile, long? isnObj, long kindObj, string dueDocgroup, CancellationToken cancellationToken = default)
        {
            // The stored access rows (with the operation's own changes), whether the caller loaded them or not.
            var accesses = (await DataContextHelper.GetCollectionAsync(refFile, p => p.RefFileAccesses, cancellationToken)).Select(p => p.DueDep).ToList();
            var result = await DataContextHelper.HasFileSecurAccessAsync(isnObj, kindObj, dueDocgroup, refFile.Securlevel, refFile.AccessMode, accesses, cancellationToken);
            return result.HasRight;
        }

        /// <summary>
        /// A file locked by another user may not be changed by this one.
        /// </summary>
        protected bool IsLockedByOther(IRefFile refFile)
        {
            return refFile.LockFlag == 1 && refFile.IsnUserLock != null && refFile.IsnUserLock != DataContextHelper.User.UserId;
        }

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

using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.HandleSources;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// A file of a card, project, visa, resolution, reply, temporary card, user audit or buffer
    /// message: each change is asked of the security service of the file's owner, and a new file
    /// takes its key from the file sequence.
    /// </summary>
    public class RefFileMutationLogic : BaseRefFileMutationLogic
    {
        public RefFileMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <inheritdoc/>
        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            RefFile = (IRefFile)entityEntry.Entity;
            RefFileState = entityEntry.State;
            // A changed file is judged as it is stored (its owner and its lock before the change),
            // with the access list it has.
            OriginalRefFile = RefFile;
            if (RefFileState == EntityState.Modified)
            {
                OriginalRefFile = DataContextHelper.GetOriginalEntity(RefFile);
                OriginalRefFile.RefFileAccesses = RefFile.RefFileAccesses;
            }

            // The contents are handed to the copy check, which reads where they were copied from.
            Handle = RefFile.Contents;
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            RefFileSecurityServiceBase security = await DataContextHelper.RefFileSecurityAsync(OriginalRefFile, cancellationToken)
                ?? throw new NotSupportedException($"{OriginalRefFile.RefFileType} is not supported for now.");

            switch (RefFileState)
            {
                case EntityState.Added:
                    if (!await security.CanAddFileAsync(RefFile.Category ?? string.Empty, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_NO_ADD_RIGHT");
                    }
                    break;
                case EntityState.Deleted:
                    if (!await security.CanDeleteFileAsync(RefFile, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_NO_DELETE_RIGHT");
                    }
                    break;
                case EntityState.Modified:
                    if (entityEntry.Property(nameof(IRefFile.Contents)).IsModified
                        && !await security.CanEditFileContentAsync(OriginalRefFile, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_NO_EDIT_CONTENT_RIGHT");
                    }
                    if (entityEntry.AnyFieldsChanged(nameof(IRefFile.Description))
                        && !await security.CanEditFileDescriptionAsync(OriginalRefFile, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_NO_EDIT_DESCRIPTION_RIGHT");
                    }
                    // The lock is the flag together with the user who holds it.
                    if (entityEntry.AnyFieldsChanged(nameof(IRefFile.LockFlag), nameof(IRefFile.IsnUserLock))
                        && !await security.CanEditFileLockFlagAsync(OriginalRefFile, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_NO_EDIT_LOCK_FLAG_RIGHT");
                    }
                    break;
            }

            await CheckCopyRightsAsync(cancellationToken);
        }

        /// <summary>
        /// Contents copied from another file need the copy right on that file.
        /// </summary>
        private async Task CheckCopyRightsAsync(CancellationToken cancellationToken = default)
        {
            if (HasBlobDataWithContentsHandle())
            {
                Handle handle = Handle.GetSource<HandleSource>().Value;
                if (handle?.Root == nameof(IRefFile))
                {
                    var id = (long?)handle.KeyValues[0];
                    IRefFile refFile = await DataContextHelper.GetEntityByPrimaryKeyAsync<IRefFile>(id, cancellationToken);

                    await CheckCopyRightsInnerAsync(refFile, cancellationToken);
                }
            }
        }

        /// <inheritdoc/>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // A new file takes its key from the sequence after every check has passed.
            if (entityEntry.State == EntityState.Added)
            {
                RefFile.IsnRefFile = await DataContextHelper.GetSeqAsync(SeqConstants.SEQ_REF_FILE, cancellationToken);
            }
        }
    }
}

using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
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
    /// A department on the access list of a file: a change of the list is a change of its file,
    /// asked of the security service of the file's owner; a new row takes its key from the
    /// access sequence.
    /// </summary>
    public class RefFileAccessMutationLogic : BaseRefFileMutationLogic
    {
        protected IRefFileAccess RefFileAccess;

        public RefFileAccessMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <inheritdoc/>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            RefFileAccess = (IRefFileAccess)entityEntry.Entity;
            RefFile = await DataContextHelper.GetEntityFromReferenceAsync(RefFileAccess, p => p.RefFile, cancellationToken);
            RefFileState = DataContext.Entry(RefFile).State;
        }

        /// <inheritdoc/>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // A file added, changed or deleted in the same save is judged by its own logic, with
            // the access list it has.
            if (RefFileState.HasAnyChange())
            {
                return;
            }

            RefFileSecurityServiceBase security = await DataContextHelper.RefFileSecurityAsync(RefFile, cancellationToken)
                ?? throw new NotSupportedException($"{RefFile.RefFileType} is not supported for now.");

            // The access list is an attribute of the file, as its description is.
            if (!await security.CanEditFileDescriptionAsync(RefFile, cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_NO_EDIT_DESCRIPTION_RIGHT");
            }
        }

        /// <inheritdoc/>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // A new row takes its key from the sequence after every check has passed.
            if (entityEntry.State == EntityState.Added)
            {
                RefFileAccess.IsnFileaccess = await DataContextHelper.GetSeqAsync(SeqConstants.SEQ_REF_FILE_ACCESS, cancellationToken);
            }
        }
    }
}

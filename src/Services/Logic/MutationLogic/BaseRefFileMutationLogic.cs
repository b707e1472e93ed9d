/*
 * Shared state and checks for reference-file mutation logic. Protected fields hold the file, its
 * original, its entity state, a blob handle, a version flag, a current file and two owners for
 * derived classes to use. The helpers test for a handle with a source, check the right to copy a
 * file, and check the right to read the buffer folder behind a file of type 9. The override
 * chooses which error is raised when the file is not current.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.HandleSources;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Threading;
using System.Threading.Tasks;

#nullable enable
namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public abstract class BaseRefFileMutationLogic : BasePrjDocMutationLogic
{
    protected IRefFile RefFile;
    protected IRefFile OriginalRefFile;
    protected EntityState RefFileState;
    protected Handle? Handle;
    protected bool IsVersion;
    protected IRefFile CurrentRefFile;
    protected IKeyedEntity MainOwner;
    protected IKeyedEntity Owner;

    public BaseRefFileMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context) { }

    protected bool HasBlobDataWithContentsHandle()
    {
        var handle = Handle;
        // A null Handle gives false, and so does a handle whose GetSource<HandleSource> returns
        // null.
        return handle?.GetSource<HandleSource>() != null;
    }

    protected async Task CheckCopyRightsInnerAsync(IRefFile refFile, CancellationToken cancellationToken = default)
    {
        // A security object is fetched for the given file, then asked CanCopyFileAsync; a refusal
        // raises OTHER_34 with the file's Description.
        if (!await (await DataContextHelper.RefFileSecurityAsync(refFile, cancellationToken)).CanCopyFileAsync(refFile, cancellationToken))
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_34", refFile.Description);
    }

    protected async Task CheckBufMessageRightsAsync(CancellationToken cancellationToken = default)
    {
        // Only a RefFileType of 9 is checked; a null type or any other value returns without a
        // check.
        if (!RefFile.RefFileType.HasValue || RefFile.RefFileType.Value != 9L)
            return;

        // IsnObject is used as the primary key of the buffer message, and the right checked is
        // read access to that message's folder.
        IBufMessage bufMessage = await DataContextHelper.GetEntityByPrimaryKeyAsync<IBufMessage>(RefFile.IsnObject, cancellationToken, cacheUse: CacheUse.Normal);
        IBufFolder bufFolder = await DataContextHelper.GetEntityFromReferenceAsync(bufMessage, p => p.BufFolder, cancellationToken, cacheUse: CacheUse.Normal);
        if (!await DataContextHelper.BufFolderSecurity(bufFolder).CanReadAsync(cancellationToken))
            throw BusinessErrorLoc<BusinessLogicException>("BUF_FOLDER_NO_READ_RIGHT");
    }

    /// <summary>
    /// The error is returned, not thrown. A file being added gets the base error, and any other
    /// state gets FILE_34 with its Description.
    /// </summary>
    protected override Exception ThrowOnNotCurrent() => DataContext.Entry(RefFile).State == EntityState.Added
        ? base.ThrowOnNotCurrent()
        : BusinessErrorLoc<BusinessLogicException>("FILE_34", RefFile.Description);
}

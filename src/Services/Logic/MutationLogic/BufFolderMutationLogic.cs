/*
 * Mutation logic for buffer folders and for the user-folder and rule entries tied to them.
 * ApplyPreLogicAsync resolves the folder behind the entry into BufFolder, and CheckRightsAsync
 * then reads that field, so pre-logic has to run first. Rights require reading access to the
 * folder's original values plus the Admin and BufCL rights. Post-logic gives a new folder a key
 * from seq_buf and refuses to delete a folder whose IsnFolder is negative.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

#nullable enable
namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class BufFolderMutationLogic : BaseMutationLogic
{
    /// <summary>
    /// Entity types this logic handles: folders, user-folder entries and rules.
    /// </summary>
    public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
  { typeof (IBufFolder), typeof (IBufUserFolder), typeof (IBufRule) };
    protected IBufFolder BufFolder;

    public BufFolderMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context) { }

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (entityEntry.Entity is IBufFolder entity)
        {
            BufFolder = entity;
        }
        else
        {
            if (entityEntry.Entity is IBufUserFolder bufUserFolder)
            {
                // For a user-folder entry or a rule, the folder is loaded through its BufFolder
                // reference with normal cache use.
                IBufFolder bufFolder = await DataContextHelper.GetEntityFromReferenceAsync(bufUserFolder, p => p.BufFolder, cancellationToken, cacheUse: CacheUse.Normal);
                BufFolder = bufFolder;
            }
            else
            {
                // Any other entity leaves BufFolder as it was.
                if (!(entityEntry.Entity is IBufRule bufRule))
                    return;

                IBufFolder bufFolder = await DataContextHelper.GetEntityFromReferenceAsync(bufRule, p => p.BufFolder, cancellationToken, cacheUse: CacheUse.Normal);
                BufFolder = bufFolder;
            }
        }
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Read access is judged on the folder's original values, so an edit in this mutation
        // cannot grant itself access; a folder being added has no original and skips the test.
        if (DataContext.Entry(BufFolder).State != EntityState.Added)
        {
            IBufFolder bufFolder = DataContextHelper.GetOriginalEntity(BufFolder);
            if (!await DataContextHelper.BufFolderSecurity(bufFolder).CanReadAsync(cancellationToken))
                throw BusinessErrorLoc<BusinessLogicException>("BUF_FOLDER_NO_READ_RIGHT");
        }

        // The Admin and BufCL rights are required for every supported entry, whatever its state.
        if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);

        if (!User.HasTechRight(TechRightDelo.BufCL))
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.BufCL);
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Rules and user-folder entries get no post-logic.
        if (!(entityEntry.Entity is IBufFolder))
            return;
        
        if (entityEntry.State == EntityState.Added)
        {
            // A key set by the caller is kept; a new key is drawn only when IsnFolder is null.
            if (!BufFolder.IsnFolder.HasValue)
                BufFolder.IsnFolder = await DataContextHelper.GetSeqAsync("seq_buf", cancellationToken);
        }
        else
        {
            long? isnFolder = BufFolder.IsnFolder;
            // The lifted comparison treats null as not negative: deleting a folder with IsnFolder
            // -1 throws, but with null it goes through.
            if (isnFolder < 0L && entityEntry.State == EntityState.Deleted)
                throw new InvalidOperationException(SystemErrors.BUF_FOLDER_REMOVE_SYS_FOLDERS);
        }
    }
}

/*
 * Mutation logic for buffer messages and their field entries. Pre-logic puts the affected message
 * in BufMessage, loading it through the reference for a field entry. The rights check then needs
 * read access to the message's folder. Post-logic gives each newly added message a key from
 * seq_buf, the same sequence folders use.
 */
using Briraria.Delo.Platform.Storage.Extensions;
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

public class BufMessageMutationLogic : BaseMutationLogic
{
    /// <summary>
    /// Entity types this logic handles: messages and their field entries.
    /// </summary>
    public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
  { typeof (IBufMessage), typeof (IBufMessageFields) };
    protected IBufMessage BufMessage;

    public BufMessageMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context) { }

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (entityEntry.Entity is IBufMessage entity)
        {
            BufMessage = entity;
        }
        else
        {
            // Entities of other types leave BufMessage unchanged.
            if (!(entityEntry.Entity is IBufMessageFields bufMessageFields))
                return;

            IBufMessage bufMessage = await DataContextHelper.GetEntityFromReferenceAsync(bufMessageFields, p => p.BufMessage, cancellationToken, cacheUse: CacheUse.Normal);
            BufMessage = bufMessage;
        }
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        IBufFolder bufFolder = await DataContextHelper.GetEntityFromReferenceAsync(BufMessage, p => p.BufFolder, cancellationToken, cacheUse: CacheUse.Normal);
        // The folder's original values are used unless the folder itself is being added, so a
        // pending edit to the folder cannot widen access.
        if (DataContext.Entry(bufFolder).State != EntityState.Added)
            bufFolder = DataContextHelper.GetOriginalEntity(bufFolder);
        if (!await DataContextHelper.BufFolderSecurity(bufFolder).CanReadAsync(cancellationToken))
            throw BusinessErrorLoc<BusinessLogicException>("BUF_FOLDER_NO_READ_RIGHT");
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (!(entityEntry.Entity is IBufMessage) || entityEntry.State != EntityState.Added)
            return;
        
        // Unlike folders, an existing IsnMessage on a new message is always replaced with the next
        // sequence value.
        BufMessage.IsnMessage = await DataContextHelper.GetSeqAsync("seq_buf", cancellationToken);
    }
}

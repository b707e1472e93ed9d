/*
 * When the base entry's due docgroup changes, this clears the card's ArRcValue fields that only
 * the old docgroup used. It also puts the document into the current cabinet's folder of a given
 * kind. Both methods work on DocRc and save through the data context; the docgroup step saves only
 * when that field changed and an ArRcValue exists.
 */
namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

public partial class DocRcMutationLogic : BaseDocRcMutationLogic
{

    /// <summary>
    /// Does nothing unless the base entry is Modified with DueDocgroup among the changed fields, or
    /// if the card has no ArRcValue.
    /// </summary>
    private async Task ChangeArRcValueForDocgroupAsync(CancellationToken cancellationToken)
    {
        var baseEntry = Entries.Single(p => p.IsBase);
        if (baseEntry.State == EntityState.Modified && baseEntry.AnyFieldsChanged(nameof(IDocRc.DueDocgroup)))
        {
            var arRcValue = await DataContextHelper.GetEntityFromReferenceAsync<IDocRc, IArRcValue>(DocRc, p => p.ArRcValue, cancellationToken);
            if (arRcValue is null)
            {
                return;
            }

            var arDescript = await ServiceProvider.GetRequiredService<ArDescriptCachingService>().GetOrAddAsync(cancellationToken);
            var dbColumns = await DataContextHelper.GetDbModelColumnsAsync<IArRcValue>(cancellationToken);
            // The new Docgroup's base logic runs only if _arRcValueUpdated is false, so it is not
            // applied twice.
            if (!_arRcValueUpdated)
            {
                ArValueHelperService helper = await DataContextHelper.ArValueHelperAsync(arRcValue, Docgroup, cancellationToken);
                helper.ApplyBaseLogic();
            }

            // OriginalValues holds the docgroup as it was before the edit, so the old docgroup is
            // the one compared below.
            var originDocgroup = await DocgroupCachingService.GetDocgroupAsync((string)baseEntry.OriginalValues[nameof(DocRc.DueDocgroup)], cancellationToken);
            // Tracking arRcValue lets the indexer writes below reach SaveChangesAsync.
            DataContext.EnsureTracked(arRcValue);
            // If the old docgroup has descripts 1, 2 and 3 and the new one has only 2, the fields
            // for 1 and 3 are cleared, but only where that property is a database column.
            foreach (var arDocgroup in originDocgroup.ArDocgroups.Where(arDocgroup => !Docgroup.ArDocgroups.Any(d => arDocgroup.IsnArDescript == d.IsnArDescript)))
            {
                var arDescipt = arDescript.ArDescriptsById[arDocgroup.IsnArDescript!.Value];
                var propertyName = arDescipt.ApiName.AsPropertyName(arDescipt.GqlApiName);
                if (dbColumns.Contains(propertyName))
                {
                    arRcValue[propertyName] = null!;
                }
            }

            await DataContext.SaveChangesAsync(cancellationToken);
        }
    }

    private async Task AddToFolderAsync(CabinetFolderKind kind, CancellationToken cancellationToken)
    {
        var cab = await DataContextHelper.GetEntityByPrimaryKeyAsync<ICabinet>(DeloContext.ViewContext.CurrentCabIsn, cancellationToken);
        // If this cabinet has no folder of this kind with a nonzero UserCount, nothing is saved.
        var folder = await DataContext.Folders.Where(p => p.FolderKind == kind && p.UserCount != 0 && p.IsnCabinet == cab.IsnCabinet).AsNoTracking().FirstOrDefaultAsync(cancellationToken);
        if (folder != null)
        {
            var folderItems = await DataContext.DocFolderItems.Where(p => p.IsnDoc == DocRc.IsnDoc && p.IsnFolder == folder.IsnFolder && p.IsnResolution == null).AsNoTracking().ToListAsync(cancellationToken);
            // Untracked items are attached before Hold is set, so only items with Hold 0 are
            // updated.
            foreach (var folderItem in folderItems.Where(p => p.Hold == 0))
            {
                DataContext.EnsureTracked(folderItem);
                folderItem.Hold = 1;
            }

            // A new item with Hold 1 is added only when the document has no item without a
            // resolution in this folder.
            if (!folderItems.Any())
            {
                var folderItem = DataContext.CreateDocFolderItem();
                folderItem.IsnFolder = folder.IsnFolder!.Value;
                folderItem.IsnDoc = DocRc.IsnDoc!.Value;
                folderItem.Hold = 1;
                DataContext.SetAddedState(folderItem);
            }

            await SaveChangesAsync(cancellationToken: cancellationToken);
        }
    }
}

using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Folder items of a project that belong to a competitor of a process task.
    /// </summary>
    public partial class MutationHelperService
    {
        /// <summary>
        /// As the form without a competitor, but an item of a competitor of a process task is
        /// found and created by the competitor's id (after the executor's and the visa/sign's).
        /// </summary>
        public async Task<IPrjFolderItem> CheckAndAddPrjFolderItemAsync(long? isnPrj, long? isnPrjExec, long? isnPrjVisaSign, long? isnProcessTaskCompetitor, long? isnCabinet, CabinetFolderKind folderKind, CancellationToken cancellationToken = default)
        {
            if (isnPrjExec.HasValue || isnPrjVisaSign.HasValue || !isnProcessTaskCompetitor.HasValue)
            {
                return await CheckAndAddPrjFolderItemAsync(isnPrj, isnPrjExec, isnPrjVisaSign, isnCabinet, folderKind, cancellationToken);
            }

            var prjFolderItem = await _dataContext.PrjFolderItems
                .Where(p => p.IsnPrj == isnPrj && p.IsnProcessTaskCompetitor == isnProcessTaskCompetitor)
                .AsNoTracking()
                .SingleOrDefaultAsync(cancellationToken);
            if (prjFolderItem == null)
            {
                var folder = await _dataContextHelper.GetEntityAsync<IFolder>(cancellationToken, CacheUse.Normal, ("IsnCabinet", isnCabinet), ("FolderKind", folderKind));
                if (folder == null)
                {
                    return null;
                }
                prjFolderItem = _dataContext.CreatePrjFolderItem();
                prjFolderItem.IsnPrj = isnPrj;
                prjFolderItem.IsnProcessTaskCompetitor = isnProcessTaskCompetitor;
                prjFolderItem.IsnFolder = folder.IsnFolder.Value;
                prjFolderItem.GreenFlag = 1;
                _dataContext.SetAddedState(prjFolderItem);
            }
            return prjFolderItem;
        }

        /// <summary>
        /// Deletes the folder items of the project that belong to the executor, the visa/sign
        /// record or the competitor given (each id that is given); nothing when none is given.
        /// </summary>
        public async Task DeletePrjFolderItemAsync(long? isnPrj, long? isnPrjExec, long? isnPrjVisaSign, long? isnProcessTaskCompetitor, CancellationToken cancellationToken = default)
        {
            if (!isnPrjExec.HasValue && !isnPrjVisaSign.HasValue && !isnProcessTaskCompetitor.HasValue)
            {
                return;
            }

            var items = await _dataContext.PrjFolderItems
                .Where(p => p.IsnPrj == isnPrj &&
                    (isnPrjExec.HasValue && p.IsnPrjExec == isnPrjExec ||
                     isnPrjVisaSign.HasValue && p.IsnPrjVisaSign == isnPrjVisaSign ||
                     isnProcessTaskCompetitor.HasValue && p.IsnProcessTaskCompetitor == isnProcessTaskCompetitor))
                .ToListAsync(cancellationToken);
            foreach (var item in items)
            {
                _dataContext.SetDeletedState(item);
            }
        }
    }
}

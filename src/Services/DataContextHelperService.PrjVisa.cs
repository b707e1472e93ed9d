using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// What the logic of a project's visas and signatures asks of the database: the files of a
    /// record, the parent visa, the docgroups of a user list, the subscription to a project's files,
    /// and the overrides of the BPM tasks, signatures and visa rows.
    /// </summary>
    public partial class DataContextHelperService
    {

        public IPrjSignFunctionsOverride PrjSignFunctions => ServiceProvider.GetRequiredService<IPrjSignFunctionsOverride>();

        public IPrjVisaSignFunctionsOverride PrjVisaSignFunctions => ServiceProvider.GetRequiredService<IPrjVisaSignFunctionsOverride>();

        /// <summary>
        /// The files of a record: those of the owner kind refFileType (RefFileType: 4 a project,
        /// 5 a visa or signature...) whose owner (IsnObject) is the record's key, the field keyName.
        /// </summary>
        public async Task<List<IRefFile>> GetRefFileListAsync(IKeyedEntity owner, string keyName, long refFileType, CancellationToken cancellationToken = default)
        {
            if (owner?[keyName] is not { } key)
                return new List<IRefFile>();
            var isnObject = Convert.ToInt64(key);
            return await DataContext.RefFiles.Where(p => p.RefFileType == refFileType && p.IsnObject == isnObject)
                .AsNoTracking()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// The visa or signature of the same project whose person is the given row's DuePersonParent:
        /// the one of this operation when it holds one (whatever its state), else the stored one;
        /// none when the row names no parent or the project has no such row.
        /// </summary>
        public async Task<IPrjVisaSign> GetParentPrjVisaSignAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(prjVisaSign.DuePersonParent))
                return null;
            var isnPrj = prjVisaSign.IsnPrj ?? prjVisaSign.PrjRc?.IsnPrj;
            var tracked = DataContext.ChangeTracker.Entries<IPrjVisaSign>()
                .Select(p => p.Entity)
                .FirstOrDefault(p => p != prjVisaSign && p.DuePerson == prjVisaSign.DuePersonParent
                                     && (p.IsnPrj ?? p.PrjRc?.IsnPrj) == isnPrj
                                     && (isnPrj != null || p.PrjRc == prjVisaSign.PrjRc));
            if (tracked != null || isnPrj == null)
                return tracked;
            return await DataContext.PrjVisaSigns.FirstOrDefaultAsync(p => p.IsnPrj == isnPrj && p.DuePerson == prjVisaSign.DuePersonParent, cancellationToken);
        }

        /// <summary>
        /// Whether the docgroup or one of its parents is an item of the user list (its items hold
        /// docgroup nodes); false when no list is given.
        /// </summary>
        public async Task<bool> CheckDocgroupInUserListsAsync(long? isnList, string dueDocgroup, CancellationToken cancellationToken = default)
        {
            if (isnList == null || string.IsNullOrEmpty(dueDocgroup))
                return false;
            var docgroups = await GetDocgroupListItemsAsync(isnList.Value, cancellationToken);
            return docgroups.Any(p => !string.IsNullOrEmpty(p.Due) && dueDocgroup.StartsWith(p.Due));
        }

        /// <summary>
        /// Subscribes the user to the changes of a project's files: a personal subscription on the
        /// project (object kind 7) by the given channel and activity, unless the user holds one.
        /// </summary>
        public async Task AddNtfyPrjFilesAsync(long isnPrj, long isnUser, long typeChannel, long isActive, CancellationToken cancellationToken = default)
        {
            if (await DataContext.NtfyIndSubscriptions.AnyAsync(p => p.IsnObject == isnPrj && p.KindObj == 7L && p.IsnUser == isnUser
                                                                     && p.OperationCode == NtfyPrjFilesOperationCode, cancellationToken))
                return;
            var subscription = DataContext.CreateNtfyIndSubscription();
            subscription.IsnUser = isnUser;
            subscription.IsnObject = isnPrj;
            subscription.KindObj = 7L;
            subscription.OperationCode = NtfyPrjFilesOperationCode;
            subscription.TypeChannel = typeChannel;
            subscription.IsActive = isActive;
            subscription.FormDate = await DbDateTime.UtcNowAsync(cancellationToken);
            DataContext.SetAddedState(subscription);
            await DataContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// How many subscriptions of the user to the changes of a project's files there are (see
        /// <see cref="AddNtfyPrjFilesAsync"/>).
        /// </summary>
        public Task<int> CheckNtfyPrjFilesAsync(long isnPrj, long isnUser, CancellationToken cancellationToken = default)
            => DataContext.NtfyIndSubscriptions.CountAsync(p => p.IsnObject == isnPrj && p.KindObj == 7L && p.IsnUser == isnUser
                                                                && p.OperationCode == NtfyPrjFilesOperationCode, cancellationToken);

        /// <summary>
        /// The operation of a subscription to the changes of a project's files.
        /// </summary>
        public const string NtfyPrjFilesOperationCode = "PRJ_FILES";
    }
}

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Lists of the children of classifier and card rows that the classifier logic and the weight
    /// (ordering) logic read: an organization's addresses, the files of an owner, and the rows that
    /// share one key value. Like the other readers, the rows that the operation tracks are found
    /// as well.
    /// </summary>
    public partial class DataContextHelperService
    {
        /// <summary>
        /// Owner kind of an organization's address (ADDRESS.KIND_OWNER).
        /// </summary>
        private const long AddressKindOwnerOrganiz = 106;
        private const long AddressKindOwnerCitizen = 109;

        /// <summary>
        /// The addresses of an organization: the rows whose IsnOwner is its IsnNode and whose
        /// KindOwner is the organization kind (106).
        /// </summary>
        public async Task<IEnumerable<IAddress>> GetAddressListAsync(IOrganizCl organiz, CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal)
            => await GetEntitiesAsync<IAddress>(cancellationToken, cacheUse,
                (nameof(IAddress.IsnOwner), organiz.IsnNode),
                (nameof(IAddress.KindOwner), AddressKindOwnerOrganiz));

        /// <summary>
        /// The addresses of a citizen: the rows whose IsnOwner is its IsnCitizen and whose
        /// KindOwner is the citizen kind (109).
        /// </summary>
        public async Task<IEnumerable<IAddress>> GetAddressListAsync(ICitizen citizen, CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal)
            => await GetEntitiesAsync<IAddress>(cancellationToken, cacheUse,
                (nameof(IAddress.IsnOwner), citizen.IsnCitizen),
                (nameof(IAddress.KindOwner), AddressKindOwnerCitizen));

        /// <summary>
        /// The files whose main owner is the given entity: the rows whose IsnRefDoc holds the
        /// owner's value of ownerKeyName and whose KindDoc is the given kind.
        /// </summary>
        public async Task<IEnumerable<IRefFile>> GetMainRefFileListAsync(IKeyedEntity owner, string ownerKeyName, long kindDoc, CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal)
            => await GetEntitiesAsync<IRefFile>(cancellationToken, cacheUse,
                (nameof(IRefFile.IsnRefDoc), owner[ownerKeyName]),
                (nameof(IRefFile.KindDoc), kindDoc));

        /// <summary>
        /// The children of a parent that is given with the name of its key: the rows whose
        /// foreign key holds the parent's value of parentKey.
        /// </summary>
        public Task<IEnumerable<T>> GetCollectionAsync<T>(string foreignKeyName, string parentKey, IKeyedEntity parentObj, CancellationToken ct = default, CacheUse cacheUse = CacheUse.Normal) where T : class, IKeyedEntity
            => GetCollectionAsync<T>(foreignKeyName, null, parentKey, parentObj, null, false, ct, cacheUse, null, null);

        /// <summary>
        /// The children of a parent narrowed by one more column: the rows whose foreign key holds
        /// the parent's key and whose filterColumn holds filterValue.
        /// </summary>
        public async Task<IEnumerable<T>> GetCollectionAsync<T>(string foreignKeyName, string parentObjectName, string parentKeyName, IKeyedEntity parentObj,
            string collectionName, bool writeSingleObjectToCache, CancellationToken cancellationToken, CacheUse cacheUse,
            string filterColumn, object filterValue) where T : class, IKeyedEntity
            => await GetEntitiesAsync<T>(cancellationToken, cacheUse, (foreignKeyName, parentObj[parentKeyName]), (filterColumn, filterValue));

        /// <summary>
        /// The rows whose foreign key holds the given value, with no parent entity.
        /// </summary>
        public async Task<IEnumerable<T>> GetCollectionAsync<T>(string foreignKeyName, object key, bool writeSingleObjectToCache, CancellationToken cancellationToken, CacheUse cacheUse) where T : class, IKeyedEntity
            => await GetEntitiesAsync<T>(cancellationToken, cacheUse, (foreignKeyName, key));
    }
}

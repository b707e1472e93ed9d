/*
 * Base classes for blob APIs that serve a file held in one Handle-typed property of an entity
 * type. The non-generic class keeps a MIME mapping service so subclasses can turn a file name or
 * extension into a content type. The generic class reads the entity type name and the property
 * name once, at construction, and accepts a load only when a request names both. Both blob-info
 * entry points first resolve a TEntity, one from a Handle and one from a client handle's key
 * values, and then pass it to the abstract GetBlobInfoAsync(TEntity). The client-handle path also
 * rejects missing keys and runs a rights check first.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.Web.Services;
using Briraria.Platform.Storage.Middleware;
using IDataContext = Briraria.Delo.Platform.Storage.Model.IDataContext;
using SimpleEntity = Briraria.Delo.Platform.Storage.Model.SimpleEntity;

namespace Briraria.Delo.Platform.Storage.Services.Blob.BusinessBlobApis
{
    public abstract class DeloBusinessBlobApiBase : BaseBusinessBlobApi
    {
        private readonly IMimeMappingService _mimeMappingService;

        protected DeloBusinessBlobApiBase(IMimeMappingService mimeMappingService)
        {
            _mimeMappingService = mimeMappingService;
        }

        /// <summary>
        /// The result depends entirely on the injected mapping service.
        /// </summary>
        protected string ConvertFileExtToMimeType(string fileExt)
        {
            return _mimeMappingService.Map(fileExt);
        }
    }

    public abstract class DeloBusinessBlobApiBase<TEntity> : DeloBusinessBlobApiBase
    {
        /// <summary>
        /// This is the simple type name without the namespace, so it must match the interfaceName
        /// callers pass in exactly.
        /// </summary>
        private readonly string _interfaceName = typeof(TEntity).Name;
        private readonly string _propertyName;

        protected DeloBusinessBlobApiBase(IMimeMappingService mimeMappingService, Expression<Func<TEntity,global::Briraria.Platform.Storage.Blob.Handle>> propertyExpression) : base(mimeMappingService)
        {
            // The cast needs the lambda body to be a plain member access such as d =>
            // d.PhotoContents. Any other body shape throws InvalidCastException here, and for d =>
            // d.A.B only "B" is kept.
            _propertyName = ((MemberExpression)propertyExpression.Body).Member.Name;
        }
        
        public override bool IsLoadSupportedByService(string interfaceName, string path)
        {
            // The comparison is case-sensitive and ordinal. For example, IDepartment with
            // PhotoContents matches only ("IDepartment", "PhotoContents").
            return interfaceName == _interfaceName && path == _propertyName;
        }

        public override bool IsNullHandle(object entity, string interfaceName, string path)
        {
            if (entity is TEntity tEntity)
            {
                return IsNullHandle(tEntity);
            }
            
            // A null entity also lands here, because the type test above fails for null.
            return IsNullHandle(entity);
        }

        public override async Task<BlobInfo> GetBlobInfoAsync(global::Briraria.Platform.Storage.Blob.Handle handle, IMiddlewareContext middlewareContext)
        {
            // If the handle carries neither a TEntity nor a SimpleEntity, the value stays default,
            // and the abstract overload receives it unchanged.
            TEntity entity = default;
            
            if (handle.Entity is TEntity tEntity)
            {
                entity = tEntity;
            }
            else if (handle.Entity is SimpleEntity simpleEntity)
            {
                // Only the first key value is used. Unless GetEntityAsync(object) is overridden,
                // this yields default.
                entity = await GetEntityAsync(simpleEntity.KeyValues[0], middlewareContext);
            }

            return await GetBlobInfoAsync(entity, middlewareContext);
        }

        public override async Task<BlobInfo> GetBlobInfoAsync(BlobLoadClientHandle clientHandle, IMiddlewareContext middlewareContext)
        {
            if (clientHandle.PKValues == null || clientHandle.PKValues.Length == 0)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.ArgumentPropertyMustHaveValue, nameof(clientHandle.PKValues), nameof(clientHandle)));
            }
            
            var entity = await GetEntityAsync(clientHandle, middlewareContext);
            // A missing entity gives null rather than an error, and the rights check is skipped.
            if (entity == null)
            {
                return null;
            }

            // This must run before any blob info is built. Any exception it throws stops the load.
            await CheckRightsAsync(entity, clientHandle.JsonWebToken, middlewareContext);

            return await GetBlobInfoAsync(entity, middlewareContext);
        }

        protected abstract Task<BlobInfo> GetBlobInfoAsync(TEntity entity, IMiddlewareContext middlewareContext);

        protected virtual bool IsNullHandle(object entity)
        {
            return false;
        }

        protected virtual bool IsNullHandle(TEntity entity)
        {
            return false;
        }

        protected virtual Task CheckRightsAsync(TEntity entity, string jsonWebToken, IMiddlewareContext middlewareContext)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// This hook serves only the SimpleEntity branch of the Handle overload.
        /// </summary>
        protected virtual Task<TEntity> GetEntityAsync(object value, IMiddlewareContext middlewareContext)
        {
            return Task.FromResult(default(TEntity));
        }

        protected abstract Task<TEntity> GetEntityAsync(BlobLoadClientHandle clientHandle, IMiddlewareContext middlewareContext);
    }
}

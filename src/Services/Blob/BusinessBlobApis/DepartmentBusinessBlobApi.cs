/*
 * Serves a department's photo, which is stored in a separate blob table keyed by the department's
 * IsnPhoto value. A client request finds the department by its Due string. Building the blob info
 * reads the stored file extension, resolves physical table and column names from a cached database
 * model, and returns a DbUri to the contents column with the photo key as its primary key value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.BlobUris;
using Briraria.Platform.Storage.Blob.Web.Services;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using IDataContext = Briraria.Delo.Platform.Storage.Model.IDataContext;

namespace Briraria.Delo.Platform.Storage.Services.Blob.BusinessBlobApis
{
    public class DepartmentBusinessBlobApi : DeloBusinessBlobApiBase<IDepartment>
    {
        private readonly IDataContext _dataContext;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// This gives the real database table and column names for model interfaces, so the DbUri
        /// below does not hard-code them.
        /// </summary>
        private readonly DbModelCachingService<IDataContext> _dbModelCachingService;

        public DepartmentBusinessBlobApi(IDataContext dataContext, IMimeMappingService mimeMappingService, IServiceProvider serviceProvider, DbModelCachingService<IDataContext> dbModelCachingService)
            : base(mimeMappingService, department => department.PhotoContents)
        {
            _dataContext = dataContext;
            _serviceProvider = serviceProvider;
            _dbModelCachingService = dbModelCachingService;
        }

        protected override bool IsNullHandle(IDepartment department)
        {
            // A null IsnPhoto means there is no photo. The base IsNullHandle routes here whenever
            // the entity is an IDepartment.
            return department.IsnPhoto is null;
        }

        protected override async Task<IDepartment> GetEntityAsync(BlobLoadClientHandle clientHandle, IMiddlewareContext middlewareContext)
        {
            // The base class guarantees at least one key value. A non-string first value throws
            // InvalidCastException.
            var due = (string)clientHandle.PKValues[0];
            // The query runs without change tracking, through the overload that takes the service
            // provider and a QueryContext built from the middleware context.
            return await (_dataContext.Departments.Where(p => p.Due == due).AsNoTracking()).SingleOrDefaultAsync(_serviceProvider, new QueryContext<IDepartment>(middlewareContext));
        }

        protected override async Task<BlobInfo> GetBlobInfoAsync(IDepartment department, IMiddlewareContext middlewareContext)
        {
            // This guards direct calls: without a photo key there is no blob row to point at.
            if (department.IsnPhoto == null)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DepartmentNoPhoto");
            }
            
            var blobExtension = await _dataContext.DeloBlobs.Where(p => p.IsnBlob == department.IsnPhoto).Select(p => p.Extension).AsNoTracking().SingleOrDefaultAsync(middlewareContext.CancellationToken);
            // For example, ".png" gives "photo.png". A missing blob row gives a null extension and
            // just "photo".
            var fileName = "photo" + blobExtension;

            var dbModel = await _dbModelCachingService.GetOrAddAsync(middlewareContext.CancellationToken);
            var deloBlobTabName = dbModel.GetTableDbNameByInterface(typeof(IDeloBlob));
            // The indexer maps a property name to its column name in the database.
            var deloBlobPkName = dbModel.GetTableDbColumns(typeof(IDeloBlob))["IsnBlob"];
            var deloBlobContentsColumnName = dbModel.GetTableDbColumns(typeof(IDeloBlobContents))["Contents"];
                
            // The primary key value is the department's IsnPhoto. The content type comes from the
            // whole file name, for example "photo.png".
            return new BlobInfo(department.PhotoContents)
                {
                    Uri = new DbUri
                    {
                        TableName = deloBlobTabName,
                        ColumnName = deloBlobContentsColumnName,
                        PKColumns = new[] { deloBlobPkName },
                        PKValues = new object[] { department.IsnPhoto },
                        CreateNewOnSave = true
                    },
                    FileName = fileName,
                    ContentType = ConvertFileExtToMimeType(fileName)
                };
        }
    }
}

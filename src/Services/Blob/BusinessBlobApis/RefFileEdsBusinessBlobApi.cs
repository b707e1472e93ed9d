/*
 * Serves the EdsData content of RefFileEds records through the business blob API. The entity is
 * loaded by primary key, taken either from the client handle's first key value or from a raw
 * value. A valid blob token grants access. Failing that, access needs a read-view row linking the
 * user's classifier to the entity's ref file; otherwise a business error is thrown. The blob info
 * points writes at the existing EdsData column as an octet stream.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.Web.Services;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Net.Mime;

namespace Briraria.Delo.Platform.Storage.Services.Blob.BusinessBlobApis;

/// <summary>
/// Работа с BLOB-файлами покомпонентно записи базы данных
/// RefFileEds
/// </summary>
public class RefFileEdsBusinessBlobApi : DeloBusinessBlobApiBase<IRefFileEds>
{
    private readonly IDataContext _dataContext;
    private readonly BlobApiJsonWebToken _blobApiJsonWebToken;
    private readonly DataContextHelperService _dataContextHelper;

    /// <summary>
    /// The selector eds =&gt; eds.EdsData passed to the base names the property this API serves.
    /// </summary>
    public RefFileEdsBusinessBlobApi(IMimeMappingService mimeMappingService,
        DataContextHelperService dataContextHelper,
        IDataContext dataContext,
        BlobApiJsonWebToken blobApiJsonWebToken) : base(mimeMappingService,
        eds => eds.EdsData)
    {
        _dataContext = dataContext;
        _blobApiJsonWebToken = blobApiJsonWebToken;
        _dataContextHelper = dataContextHelper;
    }

    /// <summary>
    /// Загрузка записи
    /// </summary>
    /// <param name="clientHandle"></param>
    /// <param name="middlewareContext"></param>
    /// <returns></returns>
    protected override async Task<IRefFileEds> GetEntityAsync(BlobLoadClientHandle clientHandle,
        IMiddlewareContext middlewareContext)
    {
        // The unboxing cast accepts only a boxed long or null; a boxed int would throw
        // InvalidCastException.
        long? isnRefFileEds = (long?)clientHandle.PKValues[0];

        return await _dataContextHelper.GetEntityByPrimaryKeyAsync<IRefFileEds>(
            isnRefFileEds,
            middlewareContext.CancellationToken
        );
    }

    /// <summary>
    /// Загрузка записи
    /// </summary>
    /// <param name="value"></param>
    /// <param name="middlewareContext"></param>
    /// <returns></returns>
    protected override async Task<IRefFileEds> GetEntityAsync(object value, IMiddlewareContext middlewareContext)
    {
        // Same key lookup as above, but the value is cast directly rather than taken from a
        // handle.
        long? isnRefFileEds = (long?)value;

        return await _dataContextHelper.GetEntityByPrimaryKeyAsync<IRefFileEds>(
            isnRefFileEds,
            middlewareContext.CancellationToken
        );
    }

    /// <summary>
    /// Проверка прав
    /// </summary>
    /// <param name="refFileEds"></param>
    /// <param name="jsonWebToken"></param>
    /// <param name="middlewareContext"></param>
    /// <returns></returns>
    /// <exception cref="BusinessLogicException"></exception>
    protected override async Task CheckRightsAsync(IRefFileEds refFileEds, string jsonWebToken,
        IMiddlewareContext middlewareContext)
    {
        var user = middlewareContext.GetDeloContext().User;

        // A valid token skips the database rights query entirely.
        if (!_blobApiJsonWebToken.ValidateToken(jsonWebToken))
        {
            if (!await CheckRightsAsync(refFileEds, user, middlewareContext))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_4");
            }
        }
    }

    private async Task<bool> CheckRightsAsync(IRefFileEds refFileEds, User? user, IMiddlewareContext middlewareContext)
    {
        // Access is granted when any read-view row matches both the user's classifier and the
        // entity's ref file. AnyAsync translates and runs the query.
        var read = _dataContext.RefFileReadViews.Where(p =>
            p.IsnLclassif == user.UserCl.IsnLclassif &&
            p.IsnRefFile == refFileEds.IsnRefFile);

        return await read.AnyAsync(middlewareContext.CancellationToken);
    }

    /// <summary>
    /// Получение способа записи файла в базу данных
    /// </summary>
    /// <param name="eds"></param>
    /// <param name="middlewareContext"></param>
    /// <returns></returns>
    protected override Task<BlobInfo> GetBlobInfoAsync(IRefFileEds eds, IMiddlewareContext middlewareContext)
    {
        var uri = eds.EdsData.CreateUri(_dataContext);
        // Set to false here, unlike the chunk uris of the file contents processor, which set it to
        // true.
        uri.CreateNewOnSave = false;

        // The octet stream content type and the UploadFilePropertyFirst save order are the same
        // for every record.
        return Task.FromResult(new BlobInfo(eds.EdsData)
        {
            Uri = uri,
            ContentType = MediaTypeNames.Application.Octet,
            SaveOrder = FileToUploadSaveOrder.UploadFilePropertyFirst
        });
    }
}

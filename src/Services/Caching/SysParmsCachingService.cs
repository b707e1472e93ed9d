/*
 * Caches the one SysParms object through the single-object caching base, building it with
 * SysParmsHelperService.CreateNewSysParmsAsync when the base asks for a value.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;

namespace Briraria.Delo.Platform.Storage.Services.Caching;

public class SysParmsCachingService : BaseSingleObjectCachingService<IDataContext, IDataContextCaching, SysParms>
{
    public SysParmsCachingService(BaseCachingServiceDependencies deps)
        : base(deps, _entityInterfaces)
    {
    }

    /// <summary>
    /// Only null or a boxed long -99 give the suffix "-99"; any other value gives null, e.g. long
    /// 5, or int -99, since the long pattern does not match a boxed int.
    /// </summary>
    protected override string GetCacheKeySuffix(object value)
    {
        if (value == null)
        {
            return "-99";
        }

        if (value is long n && n == -99)
        {
            return "-99";
        }

        return null;
    }

    protected override string ServiceName => "SysParms";

    protected override async Task<SysParms> GetFunc(IDataContextCaching dbContext,
        CancellationToken cancellationToken = default) =>
        await SysParmsHelperService.CreateNewSysParmsAsync(dbContext, cancellationToken);

    /// <summary>
    /// Passed to the base constructor: it maps the IUserParms interface name to its user column
    /// IsnUserOwner, with nulls not allowed.
    /// </summary>
    private static readonly Dictionary<string, (string UserColumn, bool NullAllowed)> _entityInterfaces =
        new()
        {
            { (typeof(IUserParms).Name), ("IsnUserOwner", false) },
        };
}

/*
 * Caches regions keyed by the Due string of a RegionCls row, and also lets callers look them up by
 * node id. GetFunc loads the row without tracking, wraps it in a Region and passes its node id
 * with the Due to AddAltCacheKey. GetAltFunc maps a node id back to a Due. Both GetRegionAsync
 * overloads return null for an empty Due or a missing node id before reaching the cache.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching;

public class RegionCachingService
    : BaseMultiObjectAdditionalCachingService<IDataContext, IDataContextCaching, Region, string, long?>
{
    public RegionCachingService(BaseCachingServiceDependencies deps)
        : base(deps, _entityInterfaces)
    {
    }

    protected override string ServiceName { get; } = nameof(Region);


    protected override async Task<Region> GetFunc(
        IDataContextCaching dbContext,
        string due,
        CancellationToken cancellationToken
    )
    {
        // Null when no row has this Due; SingleOrDefaultAsync throws if several rows do.
        var regionCl = await dbContext.RegionCls
            .Where(p => p.Due == due)
            .AsNoTracking()
            .SingleOrDefaultAsync(cancellationToken: cancellationToken);
        if (regionCl == null) return null;

        var region = new Region(regionCl);

        AddAltCacheKey(region.RegionCl.IsnNode, due);

        return region;
    }


    protected override async Task<string> GetAltFunc(
        IDataContextCaching dbContext,
        long? isnNode,
        CancellationToken cancellationToken
    )
    {
        // Yields null when no region has this node id.
        return await dbContext.RegionCls
            .Where(p => p.IsnNode == isnNode)
            .Select(p => p.Due)
            .SingleOrDefaultAsync(cancellationToken: cancellationToken);
    }


    #region Public Methods

    public async Task<Region> GetRegionAsync(string due, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(due)) return null;

        return await GetOrAddAsync(due, cancellationToken);
    }


    public async Task<Region> GetRegionAsync(long? isnNode, CancellationToken cancellationToken = default)
    {
        if (!isnNode.HasValue) return null;

        return await GetOrAddAsync(isnNode, cancellationToken);
    }

    #endregion


    #region Private Fields

    /// <summary>
    /// Passed to the base constructor: IRegionCl paired with the Due property and a false flag.
    /// </summary>
    private static readonly Dictionary<string, (string, bool)> _entityInterfaces = new()
    {
        { nameof(IRegionCl), ("Due", false) }
    };

    #endregion
}

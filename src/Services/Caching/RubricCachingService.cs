/*
 * Caches rubrics keyed by the Due string of a RubricCls row, and also lets callers look them up by
 * node id. GetFunc loads the row without tracking, wraps it in a Rubric and passes its node id
 * with the Due to AddAltCacheKey. GetAltFunc maps a node id back to a Due. Both GetRubricAsync
 * overloads return null for an empty Due or a missing node id before reaching the cache.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching;

public class RubricCachingService
    : BaseMultiObjectAdditionalCachingService<IDataContext, IDataContextCaching, Rubric, string, long?>
{
    public RubricCachingService(BaseCachingServiceDependencies deps)
        : base(deps, _entityInterfaces)
    {
    }

    protected override string ServiceName { get; } = nameof(Rubric);


    protected override async Task<Rubric> GetFunc(
        IDataContextCaching dbContext,
        string due,
        CancellationToken cancellationToken
    )
    {
        // Null when no row has this Due; SingleOrDefaultAsync throws if several rows do.
        var rubricCl = await dbContext.RubricCls
            .Where(p => p.Due == due)
            .AsNoTracking()
            .SingleOrDefaultAsync(cancellationToken: cancellationToken);
        if (rubricCl == null) return null;

        var rubric = new Rubric(rubricCl);

        AddAltCacheKey(rubric.RubricCl.IsnNode, due);

        return rubric;
    }


    protected override async Task<string> GetAltFunc(
        IDataContextCaching dbContext,
        long? isnNode,
        CancellationToken cancellationToken
    )
    {
        // Yields null when no rubric has this node id.
        return await dbContext.RubricCls
            .Where(p => p.IsnNode == isnNode)
            .Select(p => p.Due)
            .SingleOrDefaultAsync(cancellationToken: cancellationToken);
    }


    #region Public Methods

    public async Task<Rubric> GetRubricAsync(string due, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(due)) return null;

        return await GetOrAddAsync(due, cancellationToken);
    }


    public async Task<Rubric> GetRubricAsync(long? isnNode, CancellationToken cancellationToken = default)
    {
        if (!isnNode.HasValue) return null;

        return await GetOrAddAsync(isnNode, cancellationToken);
    }

    #endregion


    #region Private Fields

    /// <summary>
    /// Passed to the base constructor: IRubricCl paired with the Due property and a false flag.
    /// </summary>
    private static readonly Dictionary<string, (string, bool)> _entityInterfaces = new()
    {
        { nameof(IRubricCl), ("Due", false) }
    };

    #endregion
}

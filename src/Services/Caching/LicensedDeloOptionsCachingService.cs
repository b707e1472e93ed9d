/*
 * Counts, for each personal subsystem, how many users with Deleted == 0 hold that option, and
 * serves the counts as one cached object. GetFunc reads only the AvSystems strings into memory,
 * then tests every string against every personal subsystem with DeloOptionsHelper.HasOption.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.License;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching;

/// <summary>
/// How many users that are not deleted hold each personal option (a '1' at its position in
/// AvSystems).
/// </summary>
public class LicensedDeloOptionsCachingService : BaseSingleObjectCachingService<IDataContext, IDataContextCaching, LicensedDeloOptions>
{
    public LicensedDeloOptionsCachingService(BaseCachingServiceDependencies deps)
        : base(deps, _entityInterfaces)
    {
    }

    protected override string ServiceName => "LicensedDeloOptions";

    protected override async Task<LicensedDeloOptions> GetFunc(IDataContextCaching dbContext, CancellationToken cancellationToken)
    {
        // Only the AvSystems column is fetched. The counting then runs in memory, once for each
        // personal subsystem over the whole list.
        var avSystems = await dbContext.UserCls.Where(p => p.Deleted == 0).Select(p => p.AvSystems).ToListAsync(cancellationToken);
        return new LicensedDeloOptions(SubSystemBase.GetInstances().Where(p => p.IsPersonal)
            .ToDictionary(p => p, p => avSystems.Count(a => DeloOptionsHelper.HasOption(a, p))));
    }

    /// <summary>
    /// IUserCl is the only entity named for this cache. It is given with its key field IsnLclassif
    /// and a true flag, and this map is passed to the base constructor.
    /// </summary>
    private static readonly Dictionary<string, (string keyField, bool global)> _entityInterfaces =
        new()
        {
            { nameof(IUserCl), ("IsnLclassif", true) },
        };
}

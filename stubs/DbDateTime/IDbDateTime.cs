// Stand-in for the host platform's database clock (Briraria.Platform.DbDateTime): the time as the
// database server tells it.
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.DbDateTime;

public interface IDbDateTime
{
    Task<DateTime> UtcNowAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Asks the database in a scope of its own, so that the clock serves work that outlives an
/// operation (background writes) as well.
/// </summary>
public class DbDateTime(IServiceScopeFactory scopeFactory) : IDbDateTime
{
    public async Task<DateTime> UtcNowAsync(CancellationToken cancellationToken = default)
    {
        using var scope = scopeFactory.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IDbContext>();
        return DateTime.SpecifyKind(
            await db.Database.SqlQueryRaw<DateTime>("SELECT CAST(now() AT TIME ZONE 'UTC' AS timestamp) AS \"Value\"").SingleAsync(cancellationToken),
            DateTimeKind.Utc);
    }
}

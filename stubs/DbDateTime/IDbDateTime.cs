// Stand-in for the host platform's database clock (Briraria.Platform.DbDateTime): the time as the
// database server tells it.
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.DbDateTime;

public interface IDbDateTime
{
    Task<DateTime> UtcNowAsync(CancellationToken cancellationToken = default);
}

public class DbDateTime(IDbContext db) : IDbDateTime
{
    public async Task<DateTime> UtcNowAsync(CancellationToken cancellationToken = default)
        => DateTime.SpecifyKind(
            await db.Database.SqlQueryRaw<DateTime>("SELECT CAST(now() AT TIME ZONE 'UTC' AS timestamp) AS \"Value\"").SingleAsync(cancellationToken),
            DateTimeKind.Utc);
}

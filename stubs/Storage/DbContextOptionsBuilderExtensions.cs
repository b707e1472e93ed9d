// Stand-in for the host platform's EF options extensions (Briraria.Platform.Storage): a command
// timeout that holds whatever provider is chosen later, and a shared connection for the provider
// already chosen.
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Briraria.Platform.Storage;

public static class DbContextOptionsBuilderExtensions
{
    public static DbContextOptionsBuilder WithCommandTimeout(this DbContextOptionsBuilder optionsBuilder, int seconds)
        => optionsBuilder.AddInterceptors(new CommandTimeoutInterceptor(seconds));

    public static DbContextOptionsBuilder UseConnection(this DbContextOptionsBuilder optionsBuilder, DbConnection connection)
    {
        var extension = optionsBuilder.Options.Extensions.OfType<RelationalOptionsExtension>().FirstOrDefault()
            ?? throw new InvalidOperationException("Choose the database provider before its connection.");
        typeof(IDbContextOptionsBuilderInfrastructure).GetMethod(nameof(IDbContextOptionsBuilderInfrastructure.AddOrUpdateExtension))!
            .MakeGenericMethod(extension.GetType())
            .Invoke(optionsBuilder, [extension.WithConnection(connection)]);
        return optionsBuilder;
    }

    private sealed class CommandTimeoutInterceptor(int seconds) : DbCommandInterceptor
    {
        public override DbCommand CommandInitialized(CommandEndEventData eventData, DbCommand result)
        {
            result.CommandTimeout = seconds;
            return result;
        }
    }
}

/*
 * Builds the EF Core options callback for data contexts. It silences two model-building warnings
 * and sets a one-hour command timeout. When the DI-registered Reference<DbConnection> holds a
 * connection, the context uses it. The caller's own action runs last.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System;
using Briraria.Platform.Storage;
using System.Data.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public static class DbContextOptionsHelper
    {
        public static Action<IServiceProvider, DbContextOptionsBuilder> DefaultOptionsAction(Action<IServiceProvider, DbContextOptionsBuilder>? optionsAction = null)
            => (serviceProvider, optionsBuilder) =>
            {
                // WithCommandTimeout is in seconds, so 3600 allows each command up to one hour.
                optionsBuilder
                    .ConfigureWarnings(warningsConfigurationBuilder =>
                    {
                        warningsConfigurationBuilder
                            .Ignore(CoreEventId.CollectionWithoutComparer)
                            .Ignore(RelationalEventId.OptionalDependentWithoutIdentifyingPropertyWarning);
                    })
                    .WithCommandTimeout(3600);
                // The Reference must be registered or GetRequiredService throws; a null Target
                // leaves the connection to be set up elsewhere, for example by optionsAction.
                var connection = serviceProvider.GetRequiredService<Reference<DbConnection>>();
                if (connection.Target != null)
                {
                    optionsBuilder.UseConnection(connection.Target);
                }
                // Running the caller's action after the defaults lets its settings replace the
                // timeout, warnings or connection set above.
                optionsAction?.Invoke(serviceProvider, optionsBuilder);
            };
    }

}

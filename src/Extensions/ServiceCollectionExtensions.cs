using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.License;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// The module's start: registers its classes into the host.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        private static readonly Lazy<bool> Registries = new(() =>
        {
            AbsoluteRightDelo.Init();
            CardRightDelo.Init();
            TechRightDelo.Init();
            StreamScanRightDelo.Init();
            SubSystemDelo.Init();
            return true;
        });

        public static IServiceCollection AddDeloStorage(this IServiceCollection services, IConfiguration configuration)
        {
            // The registries throw on a second Init, and a process may build several providers.
            _ = Registries.Value;
            return services;
        }
    }
}

/*
 * Exposes one shared ResourceManager, through IResourceManagerWrapper, that reads the Resources
 * table embedded in the assembly holding the AppSettings Resources class.
 */
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.AppSettings.Properties;
using System.Reflection;
using System.Resources;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public class ResourceManagerWrapperAppSettings : IResourceManagerWrapper
    {
        public ResourceManager ResourceManager => _resourceManager;
        /// <summary>
        /// Static, so every wrapper instance returns the same manager, created once per process.
        /// </summary>
        private static readonly ResourceManager _resourceManager = new ResourceManager("Briraria.Platform.AppSettings.Properties.Resources", Assembly.GetAssembly(typeof(Resources)));
    }
}

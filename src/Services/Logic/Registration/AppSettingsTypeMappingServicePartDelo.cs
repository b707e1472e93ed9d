/*
 * A Delo-specific subtype of the app-settings mapping part, so that the app-settings mutation part
 * can inject and query only these parts.
 */
using Briraria.Platform.AppSettings;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
    public class AppSettingsTypeMappingServicePartDelo : AppSettingsTypeMappingServicePart
    {
        public AppSettingsTypeMappingServicePartDelo(HashSet<Type> types) : base(types)
        {
        }
    }
}

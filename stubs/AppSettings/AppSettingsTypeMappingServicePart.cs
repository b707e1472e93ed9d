// Stand-in for the host platform's settings type map (Briraria.Platform.AppSettings): the settings
// types that a module stores through the host.
namespace Briraria.Platform.AppSettings;

public class AppSettingsTypeMappingServicePart(HashSet<Type> types)
{
    public IEnumerable<Type> SupportedTypes => types;
}

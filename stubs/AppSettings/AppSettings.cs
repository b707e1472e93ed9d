// Stand-in for the host platform's settings entities (Briraria.Platform.AppSettings): application
// settings stored by namespace and type, and users' own settings.
using Briraria.Platform.Storage;

namespace Briraria.Platform.AppSettings;

public interface IAppSettings : IKeyedEntity
{
    string Namespace { get; set; }

    string Typename { get; set; }
}

public interface IUserSetting : IKeyedEntity
{
    long? UserId { get; set; }
}

// Stand-in for the host platform's settings entities (Briraria.Platform.AppSettings): application
// settings stored by namespace and type, and users' own settings.
using System.ComponentModel.DataAnnotations;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.AppSettings;

public interface IAppSettings : IKeyedEntity
{
    string Namespace { get; set; }

    string Typename { get; set; }

    /// <summary>
    /// The name of this instance of the settings type ("Default", or the name of the object that
    /// the settings are for, such as a storage library).
    /// </summary>
    string Instance { get; set; }
}

public interface IUserSetting : IKeyedEntity
{
    long? UserId { get; set; }

    /// <summary>
    /// When the setting was stored (UTC, by the database clock).
    /// </summary>
    DateTime? TimeStamp { get; set; }
}

/// <summary>
/// A settings row: one per settings type and instance.
/// </summary>
[PrimaryKey(nameof(Namespace), nameof(Typename), nameof(Instance))]
public class AppSettings : KeyedEntity, IAppSettings
{
    public string Namespace { get; set; }

    public string Typename { get; set; }

    public string Instance { get; set; }
}

/// <summary>
/// A user's setting; the host numbers its rows (the database does).
/// </summary>
public class UserSetting : KeyedEntity, IUserSetting
{
    [Key]
    public long? Id { get; set; }

    public long? UserId { get; set; }

    public DateTime? TimeStamp { get; set; }
}

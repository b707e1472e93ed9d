/*
 * Row model keyed by Id, with a nullable RevokedAt timestamp and a DuePerson string, exposed
 * through IMipaDigest.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMipaDigest : IKeyedEntity
{
    long? Id { get; set; }

    DateTime? RevokedAt { get; set; }

    string DuePerson { get; set; }
}

[Display(Name = "MipaDigest_name", ResourceType = typeof(Resources))]
internal class MipaDigest : KeyedEntity, IMipaDigest
{
    [Display(Name = "MipaDigest_Id_name", ResourceType = typeof(Resources))]
    [Key]
    public long? Id { get; set; }

    /// <summary>
    /// RevokedAt is nullable, so a row can exist without it. Nothing in the type ties it to Id or
    /// DuePerson.
    /// </summary>
    [Display(Name = "MipaDigest_RevokedAt_name", ResourceType = typeof(Resources))]
    public DateTime? RevokedAt { get; set; }

    [Display(Name = "MipaDigest_DuePerson_name", ResourceType = typeof(Resources))]
    public string DuePerson { get; set; }
}

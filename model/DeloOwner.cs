/*
 * Maps a record with a Name and an IsnOrganiz value, exposed through IDeloOwner while the internal
 * DeloOwner class carries the key and display-name attributes.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeloOwner : IKeyedEntity
{
    long? IsnDeloOwner { get; set; }

    long? IsnOrganiz { get; set; }

    string Name { get; set; }
}

[Display(Name = "DeloOwner_name", ResourceType = typeof(Resources))]
internal class DeloOwner : KeyedEntity, IDeloOwner
{
    [Display(Name = "DeloOwner_IsnDeloOwner_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDeloOwner { get; set; }

    /// <summary>
    /// A plain nullable number; no navigation property or ForeignKey attribute ties it to another
    /// entity here.
    /// </summary>
    [Display(Name = "DeloOwner_IsnOrganiz_name", ResourceType = typeof(Resources))]
    public long? IsnOrganiz { get; set; }

    [Display(Name = "DeloOwner_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }
}

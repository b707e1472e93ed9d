/*
 * A keyed entity whose only column is its IsnMedoDispatcherProt key; callers use the public
 * interface, and the internal class supplies the key attribute and localized display name.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMedoDispatcherProt : IKeyedEntity
{
    long? IsnMedoDispatcherProt { get; set; }
}

[Display(Name = "MedoDispatcherProt_name", ResourceType = typeof(Resources))]
internal class MedoDispatcherProt : KeyedEntity, IMedoDispatcherProt
{
    [Display(Name = "MedoDispatcherProt_IsnMedoDispatcherProt_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnMedoDispatcherProt { get; set; }
}

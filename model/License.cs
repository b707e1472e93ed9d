using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Licensing;

/// <summary>
/// The licence record of the system (its keys get no temporary-key mapping).
/// </summary>
public interface ILicense : IKeyedEntity
{
    string SerialNumber { get; set; }
}

[Display(Name = "License_name", ResourceType = typeof(Resources))]
internal class License : KeyedEntity, ILicense
{
    [Display(Name = "License_SerialNumber_name", ResourceType = typeof(Resources))]
    [Key]
    public string SerialNumber { get; set; }
}

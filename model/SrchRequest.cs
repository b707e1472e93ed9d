using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchRequest : IKeyedEntity
{
    long? IsnRequest { get; set; }
}

[Display(Name = "SrchRequest_name", ResourceType = typeof(Resources))]
internal class SrchRequest : KeyedEntity, ISrchRequest
{
    [Display(Name = "SrchRequest_IsnRequest_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRequest { get; set; }
}

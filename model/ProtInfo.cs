/*
 * Defines an entity keyed by IsnProtInfo, which Prot rows reach through their own IsnProtInfo
 * column. Besides a channel id and a FakeInfo string, it holds Info as a Handle from the
 * platform's blob storage namespace.
 */
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtInfo : IKeyedEntity
{
    long? IsnProtInfo { get; set; }

    long? IsnChannel { get; set; }

    string FakeInfo { get; set; }

    Handle Info { get; set; }
}

[Display(Name = "ProtInfo_name", ResourceType = typeof(Resources))]
internal class ProtInfo : KeyedEntity, IProtInfo
{
    [Display(Name = "ProtInfo_IsnProtInfo_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnProtInfo { get; set; }

    [Display(Name = "ProtInfo_IsnChannel_name", ResourceType = typeof(Resources))]
    public long? IsnChannel { get; set; }

    [Display(Name = "ProtInfo_FakeInfo_name", ResourceType = typeof(Resources))]
    public string FakeInfo { get; set; }

    [Display(Name = "ProtInfo_Info_name", ResourceType = typeof(Resources))]
    public Handle Info { get; set; }
}

/*
 * Row model with only a key, IsnPassStopList, and a ClassifName string. It has no navigation or
 * NotMapped members, so every declared property is a stored column.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPassStopList : IKeyedEntity
{
    long? IsnPassStopList { get; set; }

    string ClassifName { get; set; }
}

[Display(Name = "PassStopList_name", ResourceType = typeof(Resources))]
internal class PassStopList : KeyedEntity, IPassStopList
{
    [Display(Name = "PassStopList_IsnPassStopList_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPassStopList { get; set; }

    [Display(Name = "PassStopList_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }
}

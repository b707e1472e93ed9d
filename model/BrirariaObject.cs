using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBrirariaObject : IKeyedEntity
{
    long? IsnBrirariaObjects { get; set; }

    string ObjectName { get; set; }

    string Comments { get; set; }

    string NameDue { get; set; }

    string NameIsn { get; set; }
}

[Display(Name = "BrirariaObject_name", ResourceType = typeof(Resources))]
internal class BrirariaObject : KeyedEntity, IBrirariaObject
{
    [Display(Name = "BrirariaObject_IsnBrirariaObjects_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnBrirariaObjects { get; set; }

    [Display(Name = "BrirariaObject_ObjectName_name", ResourceType = typeof(Resources))]
    public string ObjectName { get; set; }

    [Display(Name = "BrirariaObject_Comments_name", ResourceType = typeof(Resources))]
    public string Comments { get; set; }

    [Display(Name = "BrirariaObject_NameDue_name", ResourceType = typeof(Resources))]
    public string NameDue { get; set; }

    [Display(Name = "BrirariaObject_NameIsn_name", ResourceType = typeof(Resources))]
    public string NameIsn { get; set; }
}

/*
 * Row model keyed by IsnObjTemplate, with an IsnUser column and a RefIsnObjTemplate column.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IObjTemplate : IKeyedEntity
{
    long? IsnObjTemplate { get; set; }

    long? IsnUser { get; set; }

    long? RefIsnObjTemplate { get; set; }
}

[Display(Name = "ObjTemplate_name", ResourceType = typeof(Resources))]
internal class ObjTemplate : KeyedEntity, IObjTemplate
{
    [Display(Name = "ObjTemplate_IsnObjTemplate_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnObjTemplate { get; set; }

    [Display(Name = "ObjTemplate_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    /// <summary>
    /// RefIsnObjTemplate has the same type as the key but no ForeignKey or navigation, so EF Core
    /// neither enforces nor loads any row it may name.
    /// </summary>
    [Display(Name = "ObjTemplate_RefIsnObjTemplate_name", ResourceType = typeof(Resources))]
    public long? RefIsnObjTemplate { get; set; }
}

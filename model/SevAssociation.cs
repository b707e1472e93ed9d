/*
 * Maps an association row identified by the pair ObjectId and ObjectName, with GlobalId as a plain
 * column. Other entities in this model hold it only as an unmapped property.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevAssociation : IKeyedEntity
{
    string ObjectId { get; set; }

    string ObjectName { get; set; }

    string GlobalId { get; set; }
}

[Display(Name = "SevAssociation_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(ObjectId), nameof(ObjectName))]
internal class SevAssociation : KeyedEntity, ISevAssociation
{
    [Display(Name = "SevAssociation_ObjectId_name", ResourceType = typeof(Resources))]
    public string ObjectId { get; set; }

    [Display(Name = "SevAssociation_ObjectName_name", ResourceType = typeof(Resources))]
    public string ObjectName { get; set; }

    [Display(Name = "SevAssociation_GlobalId_name", ResourceType = typeof(Resources))]
    public string GlobalId { get; set; }
}

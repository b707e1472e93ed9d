/*
 * Defines a tag with IsnClassifTag as its key, ClassifId, OrderNum, Name, Color and Deleted
 * columns, and the list of ClassifItemTag rows that use it.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifTagCl : IKeyedEntity
{
    long? IsnClassifTag { get; set; }

    long? ClassifId { get; set; }

    long? OrderNum { get; set; }

    string Name { get; set; }

    string Color { get; set; }

    long? Deleted { get; set; }

    ICollection<IClassifItemTag> ClassifItemTags { get; set; }
}

[Display(Name = "ClassifTagCl_name", ResourceType = typeof(Resources))]
internal class ClassifTagCl : KeyedEntity, IClassifTagCl
{
    [Display(Name = "ClassifTagCl_IsnClassifTag_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnClassifTag { get; set; }

    [Display(Name = "ClassifTagCl_ClassifId_name", ResourceType = typeof(Resources))]
    public long? ClassifId { get; set; }

    [Display(Name = "ClassifTagCl_OrderNum_name", ResourceType = typeof(Resources))]
    public long? OrderNum { get; set; }

    [Display(Name = "ClassifTagCl_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = "ClassifTagCl_Color_name", ResourceType = typeof(Resources))]
    public string Color { get; set; }

    [Display(Name = "ClassifTagCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    /// <summary>
    /// InverseProperty ties this list to ClassifItemTag.ClassifTag. That row's foreign key
    /// IsnClassifTag is also part of its composite key, so moving an item to another tag changes
    /// the item's key.
    /// </summary>
    [InverseProperty("ClassifTag")]
    public List<ClassifItemTag> ClassifItemTags { get; set; } = new();

    /// <summary>
    /// The interface view wraps ClassifItemTags without copying. Assigning replaces the list with a
    /// copy whose items must all be ClassifItemTag instances.
    /// </summary>
    ICollection<IClassifItemTag> IClassifTagCl.ClassifItemTags { get => new CollectionAdapter<ClassifItemTag, IClassifItemTag>(ClassifItemTags); set => ClassifItemTags = value?.Cast<ClassifItemTag>().ToList(); }
}

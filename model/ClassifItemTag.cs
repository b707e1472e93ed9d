/*
 * Defines the join between a tag and an owning record. The owner is identified by IsnOwner plus
 * KindOwner rather than by a foreign key, while IsnClassifTag leads to the ClassifTagCl through a
 * real navigation.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifItemTag : IKeyedEntity
{
    long? IsnOwner { get; set; }

    long? KindOwner { get; set; }

    IKeyedEntity Owner { get; set; }

    long? IsnClassifTag { get; set; }

    IClassifTagCl ClassifTag { get; set; }
}

/// <summary>
/// The three-part key lets one owner carry many tags, but each tag only once: IsnOwner 10 with
/// KindOwner 2 may have tags 3 and 4, but not tag 3 twice.
/// </summary>
[Display(Name = "ClassifItemTag_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnOwner), nameof(KindOwner), nameof(IsnClassifTag))]
internal class ClassifItemTag : KeyedEntity, IClassifItemTag
{
    [Display(Name = "ClassifItemTag_IsnOwner_name", ResourceType = typeof(Resources))]
    public long? IsnOwner { get; set; }

    [Display(Name = "ClassifItemTag_KindOwner_name", ResourceType = typeof(Resources))]
    public long? KindOwner { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    [Display(Name = "ClassifItemTag_IsnClassifTag_name", ResourceType = typeof(Resources))]
    public long? IsnClassifTag { get; set; }

    [ForeignKey(nameof(IsnClassifTag))]
    public ClassifTagCl ClassifTag { get; set; }

    IClassifTagCl IClassifItemTag.ClassifTag { get => ClassifTag; set => ClassifTag = (ClassifTagCl)value; }
}

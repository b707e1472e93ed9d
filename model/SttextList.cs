/*
 * Entity for an Sttext list row keyed by IsnSttextList that links to one UserCl through IsnUser
 * and to many Sttext rows. ISttextList exposes the same data through interface types, and explicit
 * members convert between the concrete and interface forms.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttextList : IKeyedEntity
{
    long? IsnSttextList { get; set; }

    long? IsnUser { get; set; }

    long? Weight { get; set; }

    IUserCl UserCl { get; set; }

    ICollection<ISttext> Sttexts { get; set; }

    long? AllFlag { get; set; }

    long? RefIsnSttextList { get; set; }
}

[Display(Name = "SttextList_name", ResourceType = typeof(Resources))]
internal class SttextList : KeyedEntity, ISttextList
{
    [Display(Name = "SttextList_IsnSttextList_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSttextList { get; set; }

    [Display(Name = "SttextList_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [Display(Name = "SttextList_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnUser))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// The setter casts to the concrete UserCl, so an IUserCl from another implementation throws
    /// InvalidCastException; null passes through unchanged.
    /// </summary>
    IUserCl ISttextList.UserCl { get => UserCl; set => UserCl = (UserCl)value; }

    [InverseProperty("SttextList")]
    public List<Sttext> Sttexts { get; set; } = new();

    /// <summary>
    /// Each read wraps Sttexts in a new CollectionAdapter, and a write copies the items into a
    /// fresh List via ToList. A null value leaves Sttexts null, and an item that is not an Sttext
    /// throws InvalidCastException.
    /// </summary>
    ICollection<ISttext> ISttextList.Sttexts { get => new CollectionAdapter<Sttext, ISttext>(Sttexts); set => Sttexts = value?.Cast<Sttext>().ToList(); }

    [Display(Name = "SttextList_AllFlag_name", ResourceType = typeof(Resources))]
    public long? AllFlag { get; set; }

    [Display(Name = "SttextList_RefIsnSttextList_name", ResourceType = typeof(Resources))]
    public long? RefIsnSttextList { get; set; }
}

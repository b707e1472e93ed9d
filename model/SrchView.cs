/*
 * Maps a SrchView row keyed by IsnView that owns two child lists: SrchViewDesc rows linked by
 * their IsnView, and UserView rows linked through UserView.SrchView.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchView : IKeyedEntity
{
    long? IsnView { get; set; }

    ICollection<ISrchViewDesc> SrchViewDescs { get; set; }

    long? Personal { get; set; }

    ICollection<IUserView> UserViews { get; set; }
}

[Display(Name = "SrchView_name", ResourceType = typeof(Resources))]
internal class SrchView : KeyedEntity, ISrchView
{
    [Display(Name = "SrchView_IsnView_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnView { get; set; }

    /// <summary>
    /// This pairs with SrchViewDesc.SrchView, whose foreign key is SrchViewDesc.IsnView.
    /// </summary>
    [InverseProperty("SrchView")]
    public List<SrchViewDesc> SrchViewDescs { get; set; } = new();

    /// <summary>
    /// Both explicit collections behave alike: each get wraps the list in a new adapter, and each
    /// set stores a copied list or null.
    /// </summary>
    ICollection<ISrchViewDesc> ISrchView.SrchViewDescs { get => new CollectionAdapter<SrchViewDesc, ISrchViewDesc>(SrchViewDescs); set => SrchViewDescs = value?.Cast<SrchViewDesc>().ToList(); }

    [Display(Name = "SrchView_Personal_name", ResourceType = typeof(Resources))]
    public long? Personal { get; set; }

    /// <summary>
    /// The string must name UserView's navigation back to SrchView.
    /// </summary>
    [InverseProperty("SrchView")]
    public List<UserView> UserViews { get; set; } = new();

    ICollection<IUserView> ISrchView.UserViews { get => new CollectionAdapter<UserView, IUserView>(UserViews); set => UserViews = value?.Cast<UserView>().ToList(); }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchView : IKeyedEntity
{
    long? IsnView { get; set; }

    ICollection<ISrchViewDesc> SrchViewDescs { get; set; }
}

[Display(Name = "SrchView_name", ResourceType = typeof(Resources))]
internal class SrchView : KeyedEntity, ISrchView
{
    [Display(Name = "SrchView_IsnView_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnView { get; set; }

    [InverseProperty("SrchView")]
    public List<SrchViewDesc> SrchViewDescs { get; set; } = new();

    ICollection<ISrchViewDesc> ISrchView.SrchViewDescs { get => new CollectionAdapter<SrchViewDesc, ISrchViewDesc>(SrchViewDescs); set => SrchViewDescs = value?.Cast<SrchViewDesc>().ToList(); }
}

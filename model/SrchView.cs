using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchView : IKeyedEntity
{
    long? IsnView { get; set; }

    ICollection<ISrchViewDesc> SrchViewDescs { get; set; }
}

internal class SrchView : KeyedEntity, ISrchView
{
    [Key]
    public long? IsnView { get; set; }

    [InverseProperty("SrchView")]
    public List<SrchViewDesc> SrchViewDescs { get; set; } = new();

    ICollection<ISrchViewDesc> ISrchView.SrchViewDescs { get => new CollectionAdapter<SrchViewDesc, ISrchViewDesc>(SrchViewDescs); set => SrchViewDescs = value?.Cast<SrchViewDesc>().ToList(); }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILibLibrary : IKeyedEntity
{
    long? IsnLibrary { get; set; }

    string Name { get; set; }

    ICollection<ILibParam> LibParams { get; set; }
}

internal class LibLibrary : KeyedEntity, ILibLibrary
{
    [Key]
    public long? IsnLibrary { get; set; }

    public string Name { get; set; }

    [InverseProperty("LibLibrary")]
    public List<LibParam> LibParams { get; set; } = new();

    ICollection<ILibParam> ILibLibrary.LibParams { get => new CollectionAdapter<LibParam, ILibParam>(LibParams); set => LibParams = value?.Cast<LibParam>().ToList(); }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFile : IKeyedEntity
{
    long IsnRefFile { get; set; }

    long? RefFileType { get; set; }

    long? IsnFileType { get; set; }

    string Name { get; set; }

    string Description { get; set; }

    long? IsnRefDoc { get; set; }

    long? KindDoc { get; set; }
}

internal class RefFile : KeyedEntity, IRefFile
{
    [Key]
    public long IsnRefFile { get; set; }

    public long? RefFileType { get; set; }

    public long? IsnFileType { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public long? IsnRefDoc { get; set; }

    public long? KindDoc { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEvntFeed : IKeyedEntity
{
    long? IslEvent { get; set; }

    long KindObject { get; set; }

    string ObjectId { get; set; }

    string Flags { get; set; }
}

internal class EvntFeed : KeyedEntity, IEvntFeed
{
    [Key]
    public long? IslEvent { get; set; }

    public long KindObject { get; set; }

    public string ObjectId { get; set; }

    public string Flags { get; set; }
}

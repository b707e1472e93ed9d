using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocWho : IKeyedEntity
{
    long? IsnDoc { get; set; }
}

internal class DocWho : KeyedEntity, IDocWho
{
    public long? IsnDoc { get; set; }
}

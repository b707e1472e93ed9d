using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifItemTag : IKeyedEntity
{
    long? IsnOwner { get; set; }

    long? KindOwner { get; set; }

    IKeyedEntity Owner { get; set; }
}

internal class ClassifItemTag : KeyedEntity, IClassifItemTag
{
    public long? IsnOwner { get; set; }

    public long? KindOwner { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }
}

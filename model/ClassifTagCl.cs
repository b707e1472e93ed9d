using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifTagCl : IKeyedEntity
{
    long? IsnClassifTag { get; set; }

    string ClassifId { get; set; }

    long? OrderNum { get; set; }
}

internal class ClassifTagCl : KeyedEntity, IClassifTagCl
{
    public long? IsnClassifTag { get; set; }

    public string ClassifId { get; set; }

    public long? OrderNum { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IForward : IKeyedEntity
{
    long? IsnForward { get; set; }

    long? IsnDoc { get; set; }

    string DueDep { get; set; }
}

internal class Forward : KeyedEntity, IForward
{
    [Key]
    public long? IsnForward { get; set; }

    public long? IsnDoc { get; set; }

    public string DueDep { get; set; }
}

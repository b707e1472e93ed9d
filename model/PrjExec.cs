using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjExec : IKeyedEntity
{
    long? IsnPrj { get; set; }

    long? IsnPrjExec { get; set; }
}

internal class PrjExec : KeyedEntity, IPrjExec
{
    public long? IsnPrj { get; set; }

    [Key]
    public long? IsnPrjExec { get; set; }
}

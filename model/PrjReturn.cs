using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjReturn : IKeyedEntity
{
    long? IsnPrj { get; set; }

    string Reason { get; set; }
}

internal class PrjReturn : KeyedEntity, IPrjReturn
{
    public long? IsnPrj { get; set; }

    public string Reason { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRc : IKeyedEntity
{
    long IsnPrj { get; set; }
}

public class PrjRc : KeyedEntity, IPrjRc
{
    [Key]
    public long IsnPrj { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICaCategory : IKeyedEntity
{
    long? IsnCaCategory { get; set; }
}

internal class CaCategory : KeyedEntity, ICaCategory
{
    [Key]
    public long? IsnCaCategory { get; set; }
}

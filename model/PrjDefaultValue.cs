using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjDefaultValue : IKeyedEntity
{
    long? IsnDocgroup { get; set; }

    string DefaultId { get; set; }

    string Value { get; set; }
}

[PrimaryKey(nameof(IsnDocgroup), nameof(DefaultId))]
internal class PrjDefaultValue : KeyedEntity, IPrjDefaultValue
{
    public long? IsnDocgroup { get; set; }

    public string DefaultId { get; set; }

    public string Value { get; set; }
}

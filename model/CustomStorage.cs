using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICustomStorage : IKeyedEntity
{
    string ValueId { get; set; }

    long? Ordernum { get; set; }

    string Value { get; set; }

    long? OwnerKind { get; set; }

    string OwnerId { get; set; }
}

[PrimaryKey(nameof(ValueId), nameof(Ordernum))]
internal class CustomStorage : KeyedEntity, ICustomStorage
{
    public string ValueId { get; set; }

    public long? Ordernum { get; set; }

    public string Value { get; set; }

    public long? OwnerKind { get; set; }

    public string OwnerId { get; set; }
}

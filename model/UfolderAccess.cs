using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUfolderAccess : IKeyedEntity
{
    long? IsnUfolder { get; set; }

    long? IsnGrantee { get; set; }
}

[PrimaryKey(nameof(IsnUfolder), nameof(IsnGrantee))]
internal class UfolderAccess : KeyedEntity, IUfolderAccess
{
    public long? IsnUfolder { get; set; }

    public long? IsnGrantee { get; set; }
}

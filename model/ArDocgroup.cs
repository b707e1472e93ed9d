using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArDocgroup : IKeyedEntity
{
    long? IsnDocgroup { get; set; }

    long? IsnArDescript { get; set; }

    long? ArMandatory { get; set; }

    string DefValue { get; set; }

    IArDescript ArDescript { get; set; }

    long? IsnArDocgroup { get; set; }
}

[PrimaryKey(nameof(IsnDocgroup), nameof(IsnArDescript))]
internal class ArDocgroup : KeyedEntity, IArDocgroup
{
    public long? IsnDocgroup { get; set; }

    public long? IsnArDescript { get; set; }

    public long? ArMandatory { get; set; }

    public string DefValue { get; set; }

    [ForeignKey(nameof(IsnArDescript))]
    public ArDescript ArDescript { get; set; }

    IArDescript IArDocgroup.ArDescript { get => ArDescript; set => ArDescript = (ArDescript)value; }

    public long? IsnArDocgroup { get; set; }
}

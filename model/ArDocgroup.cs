using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArDocgroup : IKeyedEntity
{
    string DueDocgroup { get; set; }

    long? IsnArDescript { get; set; }

    long? ArMandatory { get; set; }

    string DefValue { get; set; }
}

[PrimaryKey(nameof(DueDocgroup), nameof(IsnArDescript))]
internal class ArDocgroup : KeyedEntity, IArDocgroup
{
    public string DueDocgroup { get; set; }

    public long? IsnArDescript { get; set; }

    public long? ArMandatory { get; set; }

    public string DefValue { get; set; }
}

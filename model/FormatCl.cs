using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFormatCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

internal class FormatCl : KeyedEntity, IFormatCl
{
    public long? IsnLclassif { get; set; }
}

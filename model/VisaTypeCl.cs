using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IVisaTypeCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    string ClassifName { get; set; }
}

internal class VisaTypeCl : KeyedEntity, IVisaTypeCl
{
    [Key]
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }

    public string ClassifName { get; set; }
}

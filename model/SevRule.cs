using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevRule : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string DueDep { get; set; }
}

internal class SevRule : KeyedEntity, ISevRule
{
    public long? IsnLclassif { get; set; }

    public string DueDep { get; set; }
}

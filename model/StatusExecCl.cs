using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IStatusExecCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

internal class StatusExecCl : KeyedEntity, IStatusExecCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }
}

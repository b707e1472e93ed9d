using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyPeriodicity : IKeyedEntity
{
    long? IsnPeriodicity { get; set; }
}

internal class NtfyPeriodicity : KeyedEntity, INtfyPeriodicity
{
    public long? IsnPeriodicity { get; set; }
}

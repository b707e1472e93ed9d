using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyPeriodicity : IKeyedEntity
{
}

internal class NtfyPeriodicity : KeyedEntity, INtfyPeriodicity
{
}

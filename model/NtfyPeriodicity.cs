using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyPeriodicity : IKeyedEntity
{
}

public class NtfyPeriodicity : KeyedEntity, INtfyPeriodicity
{
}

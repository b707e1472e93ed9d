using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyEvent : IKeyedEntity
{
}

internal class NtfyEvent : KeyedEntity, INtfyEvent
{
}

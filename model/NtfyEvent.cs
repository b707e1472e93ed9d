using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyEvent : IKeyedEntity
{
}

public class NtfyEvent : KeyedEntity, INtfyEvent
{
}

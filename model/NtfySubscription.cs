using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfySubscription : IKeyedEntity
{
}

internal class NtfySubscription : KeyedEntity, INtfySubscription
{
}

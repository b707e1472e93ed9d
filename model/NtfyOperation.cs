using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyOperation : IKeyedEntity
{
}

internal class NtfyOperation : KeyedEntity, INtfyOperation
{
}

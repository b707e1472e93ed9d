using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyOperation : IKeyedEntity
{
}

public class NtfyOperation : KeyedEntity, INtfyOperation
{
}

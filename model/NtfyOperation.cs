using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyOperation : IKeyedEntity
{
}

[Display(Name = "NtfyOperation_name", ResourceType = typeof(Resources))]
internal class NtfyOperation : KeyedEntity, INtfyOperation
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyMsgText : IKeyedEntity
{
}

[Display(Name = "NtfyMsgText_name", ResourceType = typeof(Resources))]
internal class NtfyMsgText : KeyedEntity, INtfyMsgText
{
}

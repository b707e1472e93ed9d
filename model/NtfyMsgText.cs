using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyMsgText : IKeyedEntity
{
}

internal class NtfyMsgText : KeyedEntity, INtfyMsgText
{
}

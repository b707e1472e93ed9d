using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttextControl : IKeyedEntity
{
}

internal class SttextControl : KeyedEntity, ISttextControl
{
}

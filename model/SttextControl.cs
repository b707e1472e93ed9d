using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttextControl : IKeyedEntity
{
}

public class SttextControl : KeyedEntity, ISttextControl
{
}

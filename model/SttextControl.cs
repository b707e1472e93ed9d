using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttextControl : IKeyedEntity
{
}

[Display(Name = "SttextControl_name", ResourceType = typeof(Resources))]
internal class SttextControl : KeyedEntity, ISttextControl
{
}

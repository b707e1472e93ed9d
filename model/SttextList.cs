using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttextList : IKeyedEntity
{
}

internal class SttextList : KeyedEntity, ISttextList
{
}

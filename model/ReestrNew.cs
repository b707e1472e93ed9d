using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReestrNew : IKeyedEntity
{
}

internal class ReestrNew : KeyedEntity, IReestrNew
{
}

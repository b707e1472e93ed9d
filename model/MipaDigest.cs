using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMipaDigest : IKeyedEntity
{
}

[Display(Name = "MipaDigest_name", ResourceType = typeof(Resources))]
internal class MipaDigest : KeyedEntity, IMipaDigest
{
}

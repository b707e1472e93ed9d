using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMipaDigest : IKeyedEntity
{
}

internal class MipaDigest : KeyedEntity, IMipaDigest
{
}

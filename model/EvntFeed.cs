using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEvntFeed : IKeyedEntity
{
}

internal class EvntFeed : KeyedEntity, IEvntFeed
{
}

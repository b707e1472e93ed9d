using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttext : IKeyedEntity
{
}

internal class Sttext : KeyedEntity, ISttext
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttext : IKeyedEntity
{
}

public class Sttext : KeyedEntity, ISttext
{
}

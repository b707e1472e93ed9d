using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProt : IKeyedEntity
{
}

internal class Prot : KeyedEntity, IProt
{
}

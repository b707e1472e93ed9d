using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProt : IKeyedEntity
{
}

public class Prot : KeyedEntity, IProt
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INumcreation : IKeyedEntity
{
}

public class Numcreation : KeyedEntity, INumcreation
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INumcreation : IKeyedEntity
{
}

internal class Numcreation : KeyedEntity, INumcreation
{
}

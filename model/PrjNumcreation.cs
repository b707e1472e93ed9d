using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjNumcreation : IKeyedEntity
{
}

internal class PrjNumcreation : KeyedEntity, IPrjNumcreation
{
}

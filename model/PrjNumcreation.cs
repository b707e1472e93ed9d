using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjNumcreation : IKeyedEntity
{
}

public class PrjNumcreation : KeyedEntity, IPrjNumcreation
{
}

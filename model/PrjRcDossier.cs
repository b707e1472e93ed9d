using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRcDossier : IKeyedEntity
{
}

public class PrjRcDossier : KeyedEntity, IPrjRcDossier
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRcDossier : IKeyedEntity
{
}

internal class PrjRcDossier : KeyedEntity, IPrjRcDossier
{
}

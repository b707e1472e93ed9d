using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefLinkOwner : IKeyedEntity
{
}

internal class RefLinkOwner : KeyedEntity, IRefLinkOwner
{
}

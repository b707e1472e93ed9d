using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefLinkOwner : IKeyedEntity
{
}

public class RefLinkOwner : KeyedEntity, IRefLinkOwner
{
}

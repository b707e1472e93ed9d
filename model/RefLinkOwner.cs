using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefLinkOwner : IKeyedEntity
{
}

[Display(Name = "RefLinkOwner_name", ResourceType = typeof(Resources))]
internal class RefLinkOwner : KeyedEntity, IRefLinkOwner
{
}

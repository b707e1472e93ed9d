using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAddressVidCl : IKeyedEntity
{
}

internal class AddressVidCl : KeyedEntity, IAddressVidCl
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAddressVidCl : IKeyedEntity
{
}

public class AddressVidCl : KeyedEntity, IAddressVidCl
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAddrCategoryCl : IKeyedEntity
{
}

public class AddrCategoryCl : KeyedEntity, IAddrCategoryCl
{
}

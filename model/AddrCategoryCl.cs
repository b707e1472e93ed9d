using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAddrCategoryCl : IKeyedEntity
{
}

internal class AddrCategoryCl : KeyedEntity, IAddrCategoryCl
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRegionCl : IKeyedEntity
{
}

internal class RegionCl : KeyedEntity, IRegionCl
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionCategoryCl : IKeyedEntity
{
}

internal class ResolutionCategoryCl : KeyedEntity, IResolutionCategoryCl
{
}

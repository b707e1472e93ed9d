using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionReadShortView : IKeyedEntity
{
}

internal class ResolutionReadShortView : KeyedEntity, IResolutionReadShortView
{
}

using System.Resources;

namespace Briraria.Delo.Platform.Storage.Model.Helpers;

/// <summary>
/// Gives the resource manager whose "Entity_name" and "Entity_Column_name" keys name the model's
/// tables and columns.
/// </summary>
public interface IResourceManagerWrapper
{
    ResourceManager ResourceManager { get; }
}

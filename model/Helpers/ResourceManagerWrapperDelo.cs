using System.Resources;
using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model.Helpers;

/// <summary>
/// The model's own names of tables and columns.
/// </summary>
public class ResourceManagerWrapperDelo : IResourceManagerWrapper
{
    public ResourceManager ResourceManager => Resources.ResourceManager;
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFolder : IKeyedEntity
{
}

internal class Folder : KeyedEntity, IFolder
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFolder : IKeyedEntity
{
}

public class Folder : KeyedEntity, IFolder
{
}

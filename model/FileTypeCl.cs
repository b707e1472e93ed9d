using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFileTypeCl : IKeyedEntity
{
}

public class FileTypeCl : KeyedEntity, IFileTypeCl
{
}

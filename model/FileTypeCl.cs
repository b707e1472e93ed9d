using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFileTypeCl : IKeyedEntity
{
}

internal class FileTypeCl : KeyedEntity, IFileTypeCl
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFileCategoryCl : IKeyedEntity
{
}

internal class FileCategoryCl : KeyedEntity, IFileCategoryCl
{
}

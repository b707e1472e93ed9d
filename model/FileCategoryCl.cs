using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFileCategoryCl : IKeyedEntity
{
}

public class FileCategoryCl : KeyedEntity, IFileCategoryCl
{
}

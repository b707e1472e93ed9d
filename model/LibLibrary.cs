using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILibLibrary : IKeyedEntity
{
}

[Table("lib_library")]
public class LibLibraryEntity : KeyedEntity, ILibLibrary
{
}

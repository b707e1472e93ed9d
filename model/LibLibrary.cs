using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILibLibrary : IKeyedEntity
{
}

internal class LibLibrary : KeyedEntity, ILibLibrary
{
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILibFilelink : IKeyedEntity
{
    string Id { get; set; }

    string Path { get; set; }
}

internal class LibFilelink : KeyedEntity, ILibFilelink
{
    [Key]
    public string Id { get; set; }

    public string Path { get; set; }
}

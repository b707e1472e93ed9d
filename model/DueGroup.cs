using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDueGroup : IKeyedEntity
{
    string Due { get; set; }

    string Kind { get; set; }
}

internal class DueGroup : KeyedEntity, IDueGroup
{
    public string Due { get; set; }

    public string Kind { get; set; }
}

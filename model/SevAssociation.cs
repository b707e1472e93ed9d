using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevAssociation : IKeyedEntity
{
    string ObjectId { get; set; }

    string ObjectName { get; set; }

    string GlobalId { get; set; }
}

internal class SevAssociation : KeyedEntity, ISevAssociation
{
    public string ObjectId { get; set; }

    public string ObjectName { get; set; }

    public string GlobalId { get; set; }
}

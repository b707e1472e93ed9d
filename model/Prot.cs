using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProt : IKeyedEntity
{
    string TableId { get; set; }

    string OperDescribe { get; set; }

    string SuboperId { get; set; }

    long? RefIsn { get; set; }
}

internal class Prot : KeyedEntity, IProt
{
    public string TableId { get; set; }

    public string OperDescribe { get; set; }

    public string SuboperId { get; set; }

    public long? RefIsn { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtWrite : IKeyedEntity
{
    Guid Id { get; set; }

    string TableId { get; set; }

    string OperId { get; set; }

    string SuboperId { get; set; }

    string OperDescribe { get; set; }

    long? RefIsn { get; set; }

    string OperComment { get; set; }

    long? UserIsn { get; set; }

    long? IsnProtInfo { get; set; }
}

internal class ProtWrite : KeyedEntity, IProtWrite
{
    [Key]
    public Guid Id { get; set; }

    public string TableId { get; set; }

    public string OperId { get; set; }

    public string SuboperId { get; set; }

    public string OperDescribe { get; set; }

    public long? RefIsn { get; set; }

    public string OperComment { get; set; }

    public long? UserIsn { get; set; }

    public long? IsnProtInfo { get; set; }
}

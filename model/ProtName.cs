using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtName : IKeyedEntity
{
    string TableId { get; set; }

    string OperId { get; set; }

    string SuboperId { get; set; }

    string Describtion { get; set; }

    string Note { get; set; }
}

[PrimaryKey(nameof(TableId), nameof(OperId), nameof(SuboperId))]
internal class ProtName : KeyedEntity, IProtName
{
    public string TableId { get; set; }

    public string OperId { get; set; }

    public string SuboperId { get; set; }

    public string Describtion { get; set; }

    public string Note { get; set; }
}

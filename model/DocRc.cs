using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocRc : IKeyedEntity
{
    long? IsnDoc { get; set; }

    IArRcValue ArRcValue { get; set; }

    long? KindDoc { get; set; }

    string DueDocgroup { get; set; }

    long? Securlevel { get; set; }
}

[Table("doc_rc_")]
internal class DocRc : KeyedEntity, IDocRc
{
    [Key]
    public long? IsnDoc { get; set; }

    public ArRcValue ArRcValue { get; set; }

    IArRcValue IDocRc.ArRcValue { get => ArRcValue; set => ArRcValue = (ArRcValue)value; }

    public long? KindDoc { get; set; }

    public string DueDocgroup { get; set; }

    public long? Securlevel { get; set; }
}

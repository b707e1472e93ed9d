using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IExtProt : IKeyedEntity
{
    string DbModeRec { get; set; }

    DateTime? DateTime { get; set; }

    string Machine { get; set; }

    string UserId { get; set; }

    string UserName { get; set; }

    string Process { get; set; }

    string KindObject { get; set; }

    long? IsnObject { get; set; }

    string KindParentObject { get; set; }

    long? IsnParentObject { get; set; }

    string OperName { get; set; }

    string OperResult { get; set; }

    string ResultComment { get; set; }
}

internal class ExtProt : KeyedEntity, IExtProt
{
    public string DbModeRec { get; set; }

    public DateTime? DateTime { get; set; }

    public string Machine { get; set; }

    public string UserId { get; set; }

    public string UserName { get; set; }

    public string Process { get; set; }

    public string KindObject { get; set; }

    public long? IsnObject { get; set; }

    public string KindParentObject { get; set; }

    public long? IsnParentObject { get; set; }

    public string OperName { get; set; }

    public string OperResult { get; set; }

    public string ResultComment { get; set; }
}

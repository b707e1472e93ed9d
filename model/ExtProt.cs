using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IExtProt : IKeyedEntity
{
    string DbModeRec { get; set; }
}

internal class ExtProt : KeyedEntity, IExtProt
{
    public string DbModeRec { get; set; }
}

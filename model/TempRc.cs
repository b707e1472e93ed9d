using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ITempRc : IKeyedEntity
{
    long? InsWho { get; set; }
}

internal class TempRc : KeyedEntity, ITempRc
{
    public long? InsWho { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosPrj : IKeyedEntity
{
    long? IsnDossier { get; set; }
}

internal class DosPrj : KeyedEntity, IDosPrj
{
    public long? IsnDossier { get; set; }
}

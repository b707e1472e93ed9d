using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileEds : IKeyedEntity
{
    long? IsnRefFile { get; set; }
}

internal class RefFileEds : KeyedEntity, IRefFileEds
{
    public long? IsnRefFile { get; set; }
}

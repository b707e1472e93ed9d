using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileAccess : IKeyedEntity
{
    long? IsnRefFile { get; set; }
}

internal class RefFileAccess : KeyedEntity, IRefFileAccess
{
    public long? IsnRefFile { get; set; }
}

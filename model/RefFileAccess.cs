using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileAccess : IKeyedEntity
{
    long? IsnRefFile { get; set; }

    string DueDep { get; set; }
}

internal class RefFileAccess : KeyedEntity, IRefFileAccess
{
    public long? IsnRefFile { get; set; }

    public string DueDep { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileAccess : IKeyedEntity
{
    long? IsnRefFile { get; set; }

    string DueDep { get; set; }

    IRefFile RefFile { get; set; }
}

internal class RefFileAccess : KeyedEntity, IRefFileAccess
{
    public long? IsnRefFile { get; set; }

    public string DueDep { get; set; }

    [ForeignKey(nameof(IsnRefFile))]
    public RefFile RefFile { get; set; }

    IRefFile IRefFileAccess.RefFile { get => RefFile; set => RefFile = (RefFile)value; }
}

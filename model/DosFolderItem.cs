using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosFolderItem : IKeyedEntity
{
    long? IsnDosAcl { get; set; }

    IDosAcl DosAcl { get; set; }

    long? IsnFolder { get; set; }

    long? GreenFlag { get; set; }

    long? IsnFolderItem { get; set; }
}

internal class DosFolderItem : KeyedEntity, IDosFolderItem
{
    public long? IsnDosAcl { get; set; }

    [ForeignKey(nameof(IsnDosAcl))]
    public DosAcl DosAcl { get; set; }

    IDosAcl IDosFolderItem.DosAcl { get => DosAcl; set => DosAcl = (DosAcl)value; }

    public long? IsnFolder { get; set; }

    public long? GreenFlag { get; set; }

    public long? IsnFolderItem { get; set; }
}

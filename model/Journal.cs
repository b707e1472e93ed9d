using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IJournal : IKeyedEntity
{
    long? IsnJournal { get; set; }

    long? IsnDoc { get; set; }

    long? IsnNomenc { get; set; }

    INomenklCl NomenklCl { get; set; }

    string DueAdresat { get; set; }

    IDepartment AdresatDepartment { get; set; }

    DateTime? SendDate { get; set; }

    long? OriginalNum { get; set; }
}

internal class Journal : KeyedEntity, IJournal
{
    [Key]
    public long? IsnJournal { get; set; }

    public long? IsnDoc { get; set; }

    public long? IsnNomenc { get; set; }

    [ForeignKey(nameof(IsnNomenc))]
    public NomenklCl NomenklCl { get; set; }

    INomenklCl IJournal.NomenklCl { get => NomenklCl; set => NomenklCl = (NomenklCl)value; }

    public string DueAdresat { get; set; }

    [ForeignKey(nameof(DueAdresat))]
    public Department AdresatDepartment { get; set; }

    IDepartment IJournal.AdresatDepartment { get => AdresatDepartment; set => AdresatDepartment = (Department)value; }

    public DateTime? SendDate { get; set; }

    public long? OriginalNum { get; set; }
}

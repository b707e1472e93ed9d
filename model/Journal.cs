using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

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

    JournalRecType? RecType { get; set; }

    string DueCorresp { get; set; }
}

[Display(Name = "Journal_name", ResourceType = typeof(Resources))]
internal class Journal : KeyedEntity, IJournal
{
    [Display(Name = "Journal_IsnJournal_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnJournal { get; set; }

    [Display(Name = "Journal_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    [Display(Name = "Journal_IsnNomenc_name", ResourceType = typeof(Resources))]
    public long? IsnNomenc { get; set; }

    [ForeignKey(nameof(IsnNomenc))]
    public NomenklCl NomenklCl { get; set; }

    INomenklCl IJournal.NomenklCl { get => NomenklCl; set => NomenklCl = (NomenklCl)value; }

    [Display(Name = "Journal_DueAdresat_name", ResourceType = typeof(Resources))]
    public string DueAdresat { get; set; }

    [ForeignKey(nameof(DueAdresat))]
    public Department AdresatDepartment { get; set; }

    IDepartment IJournal.AdresatDepartment { get => AdresatDepartment; set => AdresatDepartment = (Department)value; }

    [Display(Name = "Journal_SendDate_name", ResourceType = typeof(Resources))]
    public DateTime? SendDate { get; set; }

    [Display(Name = "Journal_OriginalNum_name", ResourceType = typeof(Resources))]
    public long? OriginalNum { get; set; }

    [Display(Name = "Journal_RecType_name", ResourceType = typeof(Resources))]
    public JournalRecType? RecType { get; set; }

    [Display(Name = "Journal_DueCorresp_name", ResourceType = typeof(Resources))]
    public string DueCorresp { get; set; }
}

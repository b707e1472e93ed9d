/*
 * Maps a Journal row tied to a DocRc by IsnDoc, to a NomenklCl by IsnNomenc and to two Department
 * rows by the strings DueAdresat and DueCorresp. Each relationship has a concrete navigation for
 * EF Core and an explicit interface property that casts between interface and class, so IJournal
 * callers see only interfaces. Besides these it holds further nullable number and date columns,
 * the RecType enum and CopyName.
 */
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

    IDocRc DocRc { get; set; }

    long? OwnerFlag { get; set; }

    long? VolNum { get; set; }

    long? VolStr { get; set; }

    long? StrDoc { get; set; }

    long? ReestrNum { get; set; }

    DateTime? ReestrDate { get; set; }

    long? KindDoc { get; set; }

    IDepartment CorrespDepartment { get; set; }

    long? IsnCabinet { get; set; }

    long? OrigFlag { get; set; }

    string CopyName { get; set; }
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

    /// <summary>
    /// This relationship is optional: IsnNomenc is a nullable long, so a row without it has no
    /// NomenklCl.
    /// </summary>
    [ForeignKey(nameof(IsnNomenc))]
    public NomenklCl NomenklCl { get; set; }

    INomenklCl IJournal.NomenklCl { get => NomenklCl; set => NomenklCl = (NomenklCl)value; }

    [Display(Name = "Journal_DueAdresat_name", ResourceType = typeof(Resources))]
    public string DueAdresat { get; set; }

    /// <summary>
    /// The foreign key here is the string DueAdresat, so it is matched against the Department key
    /// as a string. Since Journal references Department twice, these ForeignKey attributes are what
    /// tell EF Core which column belongs to which navigation.
    /// </summary>
    [ForeignKey(nameof(DueAdresat))]
    public Department AdresatDepartment { get; set; }

    /// <summary>
    /// Like the other explicit properties, the setter casts to Department, so any other IDepartment
    /// implementation throws InvalidCastException, and null clears the navigation.
    /// </summary>
    IDepartment IJournal.AdresatDepartment { get => AdresatDepartment; set => AdresatDepartment = (Department)value; }

    [Display(Name = "Journal_SendDate_name", ResourceType = typeof(Resources))]
    public DateTime? SendDate { get; set; }

    [Display(Name = "Journal_OriginalNum_name", ResourceType = typeof(Resources))]
    public long? OriginalNum { get; set; }

    [Display(Name = "Journal_RecType_name", ResourceType = typeof(Resources))]
    public JournalRecType? RecType { get; set; }

    [Display(Name = "Journal_DueCorresp_name", ResourceType = typeof(Resources))]
    public string DueCorresp { get; set; }

    /// <summary>
    /// DocRc is found through IsnDoc; because IsnDoc is nullable, the relationship is optional.
    /// </summary>
    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IJournal.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "Journal_OwnerFlag_name", ResourceType = typeof(Resources))]
    public long? OwnerFlag { get; set; }

    [Display(Name = "Journal_VolNum_name", ResourceType = typeof(Resources))]
    public long? VolNum { get; set; }

    [Display(Name = "Journal_VolStr_name", ResourceType = typeof(Resources))]
    public long? VolStr { get; set; }

    [Display(Name = "Journal_StrDoc_name", ResourceType = typeof(Resources))]
    public long? StrDoc { get; set; }

    [Display(Name = "Journal_ReestrNum_name", ResourceType = typeof(Resources))]
    public long? ReestrNum { get; set; }

    [Display(Name = "Journal_ReestrDate_name", ResourceType = typeof(Resources))]
    public DateTime? ReestrDate { get; set; }

    [Display(Name = "Journal_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    /// <summary>
    /// This is the second Department relationship, through DueCorresp; when DueAdresat and
    /// DueCorresp hold the same string, both navigations point at the same Department.
    /// </summary>
    [ForeignKey(nameof(DueCorresp))]
    public Department CorrespDepartment { get; set; }

    /// <summary>
    /// This setter casts to Department the same way AdresatDepartment does, so the same
    /// InvalidCastException and null rules apply.
    /// </summary>
    IDepartment IJournal.CorrespDepartment { get => CorrespDepartment; set => CorrespDepartment = (Department)value; }

    [Display(Name = "Journal_IsnCabinet_name", ResourceType = typeof(Resources))]
    public long? IsnCabinet { get; set; }

    [Display(Name = "Journal_OrigFlag_name", ResourceType = typeof(Resources))]
    public long? OrigFlag { get; set; }

    [Display(Name = "Journal_CopyName_name", ResourceType = typeof(Resources))]
    public string CopyName { get; set; }
}

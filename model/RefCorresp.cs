/*
 * Defines an entity keyed by IsnRefCorresp that ties a DocRc, through IsnDocInp, to a Contact,
 * through IsnContact. It stores a CorrespDate and a set of free strings for that pairing.
 * CorrespKind and Ordernum are plain numbers with no navigation, and both navigations are exposed
 * through IRefCorresp by explicit members that cast to the concrete classes.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefCorresp : IKeyedEntity
{
    long? IsnRefCorresp { get; set; }

    long? CorrespKind { get; set; }

    long? IsnDocInp { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    long? IsnContact { get; set; }

    IContact Contact { get; set; }

    string CorrespNum { get; set; }

    DateTime? CorrespDate { get; set; }

    string CorrespSign { get; set; }

    string TelNum { get; set; }

    string Annotat { get; set; }

    string DocName { get; set; }

    string Consists { get; set; }

    string Note { get; set; }

    string DueOrganiz { get; set; }
}

[Display(Name = "RefCorresp_name", ResourceType = typeof(Resources))]
internal class RefCorresp : KeyedEntity, IRefCorresp
{
    [Display(Name = "RefCorresp_IsnRefCorresp_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefCorresp { get; set; }

    [Display(Name = "RefCorresp_CorrespKind_name", ResourceType = typeof(Resources))]
    public long? CorrespKind { get; set; }

    /// <summary>
    /// The DocRc foreign key is named IsnDocInp rather than IsnDoc as in RefAccessCard; the
    /// ForeignKey attribute on DocRc is what ties the navigation to this column.
    /// </summary>
    [Display(Name = "RefCorresp_IsnDocInp_name", ResourceType = typeof(Resources))]
    public long? IsnDocInp { get; set; }

    /// <summary>
    /// Ordernum is stored as an ordinary nullable number; nothing in this class keeps it unique or
    /// sequential within a document.
    /// </summary>
    [Display(Name = "RefCorresp_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocInp))]
    public DocRc DocRc { get; set; }

    IDocRc IRefCorresp.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "RefCorresp_IsnContact_name", ResourceType = typeof(Resources))]
    public long? IsnContact { get; set; }

    /// <summary>
    /// This is a second, independent navigation, so a row can reference a Contact and a DocRc at
    /// once, each through its own id column.
    /// </summary>
    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    /// <summary>
    /// The interface setter casts to Contact, so only that class or null may be assigned through
    /// IRefCorresp.
    /// </summary>
    IContact IRefCorresp.Contact { get => Contact; set => Contact = (Contact)value; }

    [Display(Name = "RefCorresp_CorrespNum_name", ResourceType = typeof(Resources))]
    public string CorrespNum { get; set; }

    [Display(Name = "RefCorresp_CorrespDate_name", ResourceType = typeof(Resources))]
    public DateTime? CorrespDate { get; set; }

    [Display(Name = "RefCorresp_CorrespSign_name", ResourceType = typeof(Resources))]
    public string CorrespSign { get; set; }

    [Display(Name = "RefCorresp_TelNum_name", ResourceType = typeof(Resources))]
    public string TelNum { get; set; }

    [Display(Name = "RefCorresp_Annotat_name", ResourceType = typeof(Resources))]
    public string Annotat { get; set; }

    [Display(Name = "RefCorresp_DocName_name", ResourceType = typeof(Resources))]
    public string DocName { get; set; }

    [Display(Name = "RefCorresp_Consists_name", ResourceType = typeof(Resources))]
    public string Consists { get; set; }

    [Display(Name = "RefCorresp_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "RefCorresp_DueOrganiz_name", ResourceType = typeof(Resources))]
    public string DueOrganiz { get; set; }
}

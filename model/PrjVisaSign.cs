/*
 * Defines a stored entity, keyed by IsnPrjVisaSign, whose rows point at a PrjRc through IsnPrj, at
 * a Department through the string DuePerson and at a VisaTypeCl through IsnVisaType. Callers work
 * with IPrjVisaSign, while the internal PrjVisaSign class carries the Entity Framework Core
 * mapping. Key and ForeignKey attributes pair each scalar id with its navigation, and Display
 * attributes point every column at a localized name in Resources. Navigations typed as interfaces
 * are implemented explicitly and cast to the concrete classes. SevAssociation and RefFiles are not
 * mapped and live only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// Members mirror the class one for one, with navigations given as interface types, so a new column
/// needs a member here as well as in the class for callers to reach it.
/// </summary>
public interface IPrjVisaSign : IKeyedEntity
{
    long? IsnPrj { get; set; }

    VisaSignKind? Kind { get; set; }

    string DuePerson { get; set; }

    IDepartment PersonDepartment { get; set; }

    long? IsnPrjVisaSign { get; set; }

    long? Weight { get; set; }

    IPrjRc PrjRc { get; set; }

    DateTime? RepDate { get; set; }

    string RepText { get; set; }

    long? IsnVisaType { get; set; }

    IVisaTypeCl VisaTypeCl { get; set; }

    VisaSignSignType? SignType { get; set; }

    long? WaitFlag { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    string ProtComment { get; set; }

    string Note { get; set; }

    long? TermFlag { get; set; }

    DateTime? TermDate { get; set; }

    long? WeightSnd { get; set; }

    string DuePersonParent { get; set; }

    long? ReserveFolderFlag { get; set; }

    long? AllowFileChange { get; set; }

    long? SysNote { get; set; }

    long? Term { get; set; }

    DateTime? ReceiveDate { get; set; }

    ICollection<IRefFile> RefFiles { get; set; }

    long? PrjVersionFrom { get; set; }

    long? IsnVisaRoute { get; set; }

    long? IsnSignRoute { get; set; }

    long? AssistFlag { get; set; }
}

[Display(Name = "PrjVisaSign_name", ResourceType = typeof(Resources))]
internal class PrjVisaSign : KeyedEntity, IPrjVisaSign
{
    /// <summary>
    /// This is the column that the PrjRc navigation's ForeignKey attribute names, so the id and the
    /// navigation describe one and the same link.
    /// </summary>
    [Display(Name = "PrjVisaSign_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }

    [Display(Name = "PrjVisaSign_Kind_name", ResourceType = typeof(Resources))]
    public VisaSignKind? Kind { get; set; }

    /// <summary>
    /// This string column is the foreign key behind PersonDepartment, so the Department it points
    /// to must be keyed by a string.
    /// </summary>
    [Display(Name = "PrjVisaSign_DuePerson_name", ResourceType = typeof(Resources))]
    public string DuePerson { get; set; }

    [ForeignKey(nameof(DuePerson))]
    public Department PersonDepartment { get; set; }

    /// <summary>
    /// This is an explicit interface member. The getter returns the concrete navigation, and the
    /// setter casts, so passing an IDepartment that is not a Department throws
    /// InvalidCastException, while null clears the link.
    /// </summary>
    IDepartment IPrjVisaSign.PersonDepartment { get => PersonDepartment; set => PersonDepartment = (Department)value; }

    /// <summary>
    /// The Key attribute makes this nullable column the entity's primary key.
    /// </summary>
    [Display(Name = "PrjVisaSign_IsnPrjVisaSign_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPrjVisaSign { get; set; }

    [Display(Name = "PrjVisaSign_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    /// <summary>
    /// This uses the same cast pattern as PersonDepartment: only a PrjRc instance or null can be
    /// assigned through the interface.
    /// </summary>
    IPrjRc IPrjVisaSign.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    [Display(Name = "PrjVisaSign_RepDate_name", ResourceType = typeof(Resources))]
    public DateTime? RepDate { get; set; }

    [Display(Name = "PrjVisaSign_RepText_name", ResourceType = typeof(Resources))]
    public string RepText { get; set; }

    [Display(Name = "PrjVisaSign_IsnVisaType_name", ResourceType = typeof(Resources))]
    public long? IsnVisaType { get; set; }

    /// <summary>
    /// This navigation is bound to IsnVisaType, and the interface view of it casts to VisaTypeCl in
    /// the same way.
    /// </summary>
    [ForeignKey(nameof(IsnVisaType))]
    public VisaTypeCl VisaTypeCl { get; set; }

    IVisaTypeCl IPrjVisaSign.VisaTypeCl { get => VisaTypeCl; set => VisaTypeCl = (VisaTypeCl)value; }

    [Display(Name = "PrjVisaSign_SignType_name", ResourceType = typeof(Resources))]
    public VisaSignSignType? SignType { get; set; }

    [Display(Name = "PrjVisaSign_WaitFlag_name", ResourceType = typeof(Resources))]
    public long? WaitFlag { get; set; }

    /// <summary>
    /// This property is excluded from the database mapping, so the context never loads or saves it,
    /// and it is null on rows read from storage until other code sets it.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "PrjVisaSign_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "PrjVisaSign_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "PrjVisaSign_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "PrjVisaSign_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "PrjVisaSign_ProtComment_name", ResourceType = typeof(Resources))]
    public string ProtComment { get; set; }

    [Display(Name = "PrjVisaSign_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "PrjVisaSign_TermFlag_name", ResourceType = typeof(Resources))]
    public long? TermFlag { get; set; }

    [Display(Name = "PrjVisaSign_TermDate_name", ResourceType = typeof(Resources))]
    public DateTime? TermDate { get; set; }

    [Display(Name = "PrjVisaSign_WeightSnd_name", ResourceType = typeof(Resources))]
    public long? WeightSnd { get; set; }

    [Display(Name = "PrjVisaSign_DuePersonParent_name", ResourceType = typeof(Resources))]
    public string DuePersonParent { get; set; }

    [Display(Name = "PrjVisaSign_ReserveFolderFlag_name", ResourceType = typeof(Resources))]
    public long? ReserveFolderFlag { get; set; }

    [Display(Name = "PrjVisaSign_AllowFileChange_name", ResourceType = typeof(Resources))]
    public long? AllowFileChange { get; set; }

    [Display(Name = "PrjVisaSign_SysNote_name", ResourceType = typeof(Resources))]
    public long? SysNote { get; set; }

    [Display(Name = "PrjVisaSign_Term_name", ResourceType = typeof(Resources))]
    public long? Term { get; set; }

    [Display(Name = "PrjVisaSign_ReceiveDate_name", ResourceType = typeof(Resources))]
    public DateTime? ReceiveDate { get; set; }

    /// <summary>
    /// This is not mapped either. It starts as an empty list so callers can add files without a
    /// null check, but the setter can still replace it with null.
    /// </summary>
    [NotMapped]
    public ICollection<IRefFile> RefFiles { get; set; } = new List<IRefFile>();

    [Display(Name = "PrjVisaSign_PrjVersionFrom_name", ResourceType = typeof(Resources))]
    public long? PrjVersionFrom { get; set; }

    [Display(Name = "PrjVisaSign_IsnVisaRoute_name", ResourceType = typeof(Resources))]
    public long? IsnVisaRoute { get; set; }

    [Display(Name = "PrjVisaSign_IsnSignRoute_name", ResourceType = typeof(Resources))]
    public long? IsnSignRoute { get; set; }

    [Display(Name = "PrjVisaSign_AssistFlag_name", ResourceType = typeof(Resources))]
    public long? AssistFlag { get; set; }
}

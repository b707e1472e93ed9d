/*
 * Row model keyed by IsnPrjExec that ties an entry to a PrjRc through IsnPrj and to a Department
 * through the string DuePerson. It also stores ordering, several nullable long flags, and role and
 * signing columns. EF Core loads the two navigations from those columns, and the interface
 * re-exposes them as IPrjRc and IDepartment, casting back to the concrete types on set.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjExec : IKeyedEntity
{
    long? IsnPrj { get; set; }

    long? IsnPrjExec { get; set; }

    long? Ordernum { get; set; }

    long? IsExec { get; set; }

    long? IsAuthor { get; set; }

    IDepartment Person { get; set; }

    long? FolderFlag { get; set; }

    long? CanManageApproval { get; set; }

    long? CanManageExec { get; set; }

    long? CanWorkWithFiles { get; set; }

    long? CanWorkWithPrj { get; set; }

    IPrjRc PrjRc { get; set; }

    long? CanManageEndorse { get; set; }

    long? CanManageSign { get; set; }

    string DuePerson { get; set; }

    long? CanManageProcess { get; set; }

    string AddInfo { get; set; }

    long? DueDocSign { get; set; }

    long? DueDocSignSheet { get; set; }

    long? ExecutorRole { get; set; }

    long? IsMain { get; set; }

    long? ExecNumber { get; set; }
}

[Display(Name = "PrjExec_name", ResourceType = typeof(Resources))]
internal class PrjExec : KeyedEntity, IPrjExec
{
    /// <summary>
    /// IsnPrj is an ordinary column, not the key, so many rows may share one IsnPrj. It is also the
    /// foreign key behind PrjRc further down.
    /// </summary>
    [Display(Name = "PrjExec_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }

    [Display(Name = "PrjExec_IsnPrjExec_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPrjExec { get; set; }

    [Display(Name = "PrjExec_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [Display(Name = "PrjExec_IsExec_name", ResourceType = typeof(Resources))]
    public long? IsExec { get; set; }

    [Display(Name = "PrjExec_IsAuthor_name", ResourceType = typeof(Resources))]
    public long? IsAuthor { get; set; }

    /// <summary>
    /// The foreign key DuePerson is declared further down; nameof keeps the name checked by the
    /// compiler. A null DuePerson means no Department is linked.
    /// </summary>
    [ForeignKey(nameof(DuePerson))]
    public Department Person { get; set; }

    /// <summary>
    /// Casts to Department on set: any other IDepartment implementation throws
    /// InvalidCastException, and null clears the navigation.
    /// </summary>
    IDepartment IPrjExec.Person { get => Person; set => Person = (Department)value; }

    [Display(Name = "PrjExec_FolderFlag_name", ResourceType = typeof(Resources))]
    public long? FolderFlag { get; set; }

    /// <summary>
    /// These Can columns, like IsExec, IsAuthor and IsMain, are nullable longs. Nothing in this
    /// class limits them to particular values or ties them to one another.
    /// </summary>
    [Display(Name = "PrjExec_CanManageApproval_name", ResourceType = typeof(Resources))]
    public long? CanManageApproval { get; set; }

    [Display(Name = "PrjExec_CanManageExec_name", ResourceType = typeof(Resources))]
    public long? CanManageExec { get; set; }

    [Display(Name = "PrjExec_CanWorkWithFiles_name", ResourceType = typeof(Resources))]
    public long? CanWorkWithFiles { get; set; }

    [Display(Name = "PrjExec_CanWorkWithPrj_name", ResourceType = typeof(Resources))]
    public long? CanWorkWithPrj { get; set; }

    /// <summary>
    /// PrjRc is loaded by matching IsnPrj to the PrjRc key. With IsnPrj null, the row has no PrjRc.
    /// </summary>
    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    /// <summary>
    /// Casts to PrjRc on set, with the same InvalidCastException and null behaviour as Person.
    /// </summary>
    IPrjRc IPrjExec.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    [Display(Name = "PrjExec_CanManageEndorse_name", ResourceType = typeof(Resources))]
    public long? CanManageEndorse { get; set; }

    [Display(Name = "PrjExec_CanManageSign_name", ResourceType = typeof(Resources))]
    public long? CanManageSign { get; set; }

    /// <summary>
    /// DuePerson is both a displayed column and the foreign key for Person, so changing it changes
    /// which Department the row refers to.
    /// </summary>
    [Display(Name = "PrjExec_DuePerson_name", ResourceType = typeof(Resources))]
    public string DuePerson { get; set; }

    [Display(Name = "PrjExec_CanManageProcess_name", ResourceType = typeof(Resources))]
    public long? CanManageProcess { get; set; }

    [Display(Name = "PrjExec_AddInfo_name", ResourceType = typeof(Resources))]
    public string AddInfo { get; set; }

    [Display(Name = "PrjExec_DueDocSign_name", ResourceType = typeof(Resources))]
    public long? DueDocSign { get; set; }

    [Display(Name = "PrjExec_DueDocSignSheet_name", ResourceType = typeof(Resources))]
    public long? DueDocSignSheet { get; set; }

    /// <summary>
    /// ExecutorRole and ExecNumber are plain nullable numbers. This class gives no meaning to any
    /// particular value.
    /// </summary>
    [Display(Name = "PrjExec_ExecutorRole_name", ResourceType = typeof(Resources))]
    public long? ExecutorRole { get; set; }

    [Display(Name = "PrjExec_IsMain_name", ResourceType = typeof(Resources))]
    public long? IsMain { get; set; }

    [Display(Name = "PrjExec_ExecNumber_name", ResourceType = typeof(Resources))]
    public long? ExecNumber { get; set; }
}

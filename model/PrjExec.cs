using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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
}

internal class PrjExec : KeyedEntity, IPrjExec
{
    public long? IsnPrj { get; set; }

    [Key]
    public long? IsnPrjExec { get; set; }

    public long? Ordernum { get; set; }

    public long? IsExec { get; set; }

    public long? IsAuthor { get; set; }

    [ForeignKey(nameof(DuePerson))]
    public Department Person { get; set; }

    IDepartment IPrjExec.Person { get => Person; set => Person = (Department)value; }

    public long? FolderFlag { get; set; }

    public long? CanManageApproval { get; set; }

    public long? CanManageExec { get; set; }

    public long? CanWorkWithFiles { get; set; }

    public long? CanWorkWithPrj { get; set; }

    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjExec.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    public long? CanManageEndorse { get; set; }

    public long? CanManageSign { get; set; }

    public string DuePerson { get; set; }
}

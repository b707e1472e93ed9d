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

    string Person { get; set; }

    long? FolderFlag { get; set; }

    long? CanManageApproval { get; set; }

    long? CanManageExec { get; set; }

    long? CanWorkWithFiles { get; set; }

    long? CanWorkWithPrj { get; set; }

    IPrjRc PrjRc { get; set; }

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

    public string Person { get; set; }

    public long? FolderFlag { get; set; }

    public long? CanManageApproval { get; set; }

    public long? CanManageExec { get; set; }

    public long? CanWorkWithFiles { get; set; }

    public long? CanWorkWithPrj { get; set; }

    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjExec.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    public string DuePerson { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjExec : IKeyedEntity
{
    long? IsnPrj { get; set; }

    long? IsnPrjExec { get; set; }

    long? Ordernum { get; set; }

    string IsExec { get; set; }

    string IsAuthor { get; set; }

    string Person { get; set; }

    long? FolderFlag { get; set; }

    string CanManageApproval { get; set; }

    string CanManageExec { get; set; }

    string CanWorkWithFiles { get; set; }

    string CanWorkWithPrj { get; set; }
}

internal class PrjExec : KeyedEntity, IPrjExec
{
    public long? IsnPrj { get; set; }

    [Key]
    public long? IsnPrjExec { get; set; }

    public long? Ordernum { get; set; }

    public string IsExec { get; set; }

    public string IsAuthor { get; set; }

    public string Person { get; set; }

    public long? FolderFlag { get; set; }

    public string CanManageApproval { get; set; }

    public string CanManageExec { get; set; }

    public string CanWorkWithFiles { get; set; }

    public string CanWorkWithPrj { get; set; }
}

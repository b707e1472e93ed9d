using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBankRecvisit : IKeyedEntity
{
    long? IsnBankRecv { get; set; }

    long? IsnOrganiz { get; set; }

    IOrganizCl OrganizCl { get; set; }
}

internal class BankRecvisit : KeyedEntity, IBankRecvisit
{
    [Key]
    public long? IsnBankRecv { get; set; }

    public long? IsnOrganiz { get; set; }

    [ForeignKey(nameof(IsnOrganiz))]
    public OrganizCl OrganizCl { get; set; }

    IOrganizCl IBankRecvisit.OrganizCl { get => OrganizCl; set => OrganizCl = (OrganizCl)value; }
}

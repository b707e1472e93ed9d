using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBankRecvisit : IKeyedEntity
{
    long? IsnBankRecv { get; set; }

    long? IsnOrganiz { get; set; }

    IOrganizCl OrganizCl { get; set; }
}

[Display(Name = "BankRecvisit_name", ResourceType = typeof(Resources))]
internal class BankRecvisit : KeyedEntity, IBankRecvisit
{
    [Display(Name = "BankRecvisit_IsnBankRecv_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnBankRecv { get; set; }

    [Display(Name = "BankRecvisit_IsnOrganiz_name", ResourceType = typeof(Resources))]
    public long? IsnOrganiz { get; set; }

    [ForeignKey(nameof(IsnOrganiz))]
    public OrganizCl OrganizCl { get; set; }

    IOrganizCl IBankRecvisit.OrganizCl { get => OrganizCl; set => OrganizCl = (OrganizCl)value; }
}

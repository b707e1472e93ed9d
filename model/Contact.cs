using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IContact : IKeyedEntity
{
    long? IsnContact { get; set; }

    long? IsnOrganiz { get; set; }

    IOrganizCl OrganizCl { get; set; }

    long? Ordernum { get; set; }

    long? Deleted { get; set; }

    string EMail { get; set; }

    string MedoId { get; set; }

    string SevIndex { get; set; }

    string Surname { get; set; }

    string Duty { get; set; }

    string Department { get; set; }
}

internal class Contact : KeyedEntity, IContact
{
    [Key]
    public long? IsnContact { get; set; }

    public long? IsnOrganiz { get; set; }

    [ForeignKey(nameof(IsnOrganiz))]
    public OrganizCl OrganizCl { get; set; }

    IOrganizCl IContact.OrganizCl { get => OrganizCl; set => OrganizCl = (OrganizCl)value; }

    public long? Ordernum { get; set; }

    public long? Deleted { get; set; }

    public string EMail { get; set; }

    public string MedoId { get; set; }

    public string SevIndex { get; set; }

    public string Surname { get; set; }

    public string Duty { get; set; }

    public string Department { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArOrganizValue : IKeyedEntity
{
    long? IsnNode { get; set; }

    IOrganizCl OrganizCl { get; set; }
}

internal class ArOrganizValue : KeyedEntity, IArOrganizValue
{
    [Key]
    public long? IsnNode { get; set; }

    [ForeignKey(nameof(IsnNode))]
    public OrganizCl OrganizCl { get; set; }

    IOrganizCl IArOrganizValue.OrganizCl { get => OrganizCl; set => OrganizCl = (OrganizCl)value; }
}

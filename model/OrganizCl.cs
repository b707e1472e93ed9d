using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IOrganizCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    IArOrganizValue ArOrganizValue { get; set; }
}

internal class OrganizCl : KeyedEntity, IOrganizCl
{
    [Key]
    public long? IsnNode { get; set; }

    public ArOrganizValue ArOrganizValue { get; set; }

    IArOrganizValue IOrganizCl.ArOrganizValue { get => ArOrganizValue; set => ArOrganizValue = (ArOrganizValue)value; }
}

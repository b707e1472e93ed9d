using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArOrganizValue : IKeyedEntity
{
    long? IsnNode { get; set; }

    IOrganizCl OrganizCl { get; set; }
}

[Display(Name = "ArOrganizValue_name", ResourceType = typeof(Resources))]
internal class ArOrganizValue : KeyedEntity, IArOrganizValue
{
    [Display(Name = "ArOrganizValue_IsnNode_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNode { get; set; }

    [ForeignKey(nameof(IsnNode))]
    public OrganizCl OrganizCl { get; set; }

    IOrganizCl IArOrganizValue.OrganizCl { get => OrganizCl; set => OrganizCl = (OrganizCl)value; }
}

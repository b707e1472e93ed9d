using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFormatCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    ISevAssociation SevAssociation { get; set; }
}

[Display(Name = "FormatCl_name", ResourceType = typeof(Resources))]
internal class FormatCl : KeyedEntity, IFormatCl
{
    [Display(Name = "FormatCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }
}

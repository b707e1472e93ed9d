/*
 * Maps a SevRule entity keyed by IsnLclassif, with a DueDep string column and an in-memory
 * SevAssociation that EF Core skips.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevRule : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string DueDep { get; set; }

    ISevAssociation SevAssociation { get; set; }
}

[Display(Name = "SevRule_name", ResourceType = typeof(Resources))]
internal class SevRule : KeyedEntity, ISevRule
{
    [Display(Name = "SevRule_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "SevRule_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    /// <summary>
    /// EF Core does not persist or load this property; it holds only what code assigns.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }
}

/*
 * Maps a SevReport row keyed by IsnSevReport that records KindDoc and IsnDoc as plain numbers,
 * alongside IsnCitizen and DueOrganiz.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevReport : IKeyedEntity
{
    long? IsnSevReport { get; set; }

    long? KindDoc { get; set; }

    long? IsnDoc { get; set; }

    IKeyedEntity Owner { get; set; }

    long? IsnCitizen { get; set; }

    string DueOrganiz { get; set; }
}

[Display(Name = "SevReport_name", ResourceType = typeof(Resources))]
internal class SevReport : KeyedEntity, ISevReport
{
    [Display(Name = "SevReport_IsnSevReport_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSevReport { get; set; }

    [Display(Name = "SevReport_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "SevReport_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    /// <summary>
    /// Owner is NotMapped, so EF Core sets up no relationship between it and KindDoc or IsnDoc. It
    /// holds only the object code assigns, and nothing here keeps the two in step.
    /// </summary>
    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    [Display(Name = "SevReport_IsnCitizen_name", ResourceType = typeof(Resources))]
    public long? IsnCitizen { get; set; }

    [Display(Name = "SevReport_DueOrganiz_name", ResourceType = typeof(Resources))]
    public string DueOrganiz { get; set; }
}

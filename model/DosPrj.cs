/*
 * Maps a link row keyed by IsnDosPrj that attaches one PrjRc, through IsnPrj, to one dossier,
 * through IsnDossier. Dossier.DosPrjs lists these rows through the Dossier navigation here.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosPrj : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnPrj { get; set; }

    IDossier Dossier { get; set; }

    long? IsnDosPrj { get; set; }

    IPrjRc PrjRc { get; set; }
}

[Display(Name = "DosPrj_name", ResourceType = typeof(Resources))]
internal class DosPrj : KeyedEntity, IDosPrj
{
    [Display(Name = "DosPrj_IsnDossier_name", ResourceType = typeof(Resources))]
    public long? IsnDossier { get; set; }

    [Display(Name = "DosPrj_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }

    [ForeignKey(nameof(IsnDossier))]
    public Dossier Dossier { get; set; }

    /// <summary>
    /// Both explicit setters cast to the concrete class, so any other IDossier or IPrjRc
    /// implementation throws InvalidCastException.
    /// </summary>
    IDossier IDosPrj.Dossier { get => Dossier; set => Dossier = (Dossier)value; }

    [Display(Name = "DosPrj_IsnDosPrj_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDosPrj { get; set; }

    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    /// <summary>
    /// Only a concrete PrjRc or null can be assigned here.
    /// </summary>
    IPrjRc IDosPrj.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }
}

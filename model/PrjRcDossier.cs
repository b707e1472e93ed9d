/*
 * Declares a keyed entity that holds an optional IsnPrj, with display names read from the model's
 * resources.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRcDossier : IKeyedEntity
{
    long? IsnPrj { get; set; }
}

[Display(Name = "PrjRcDossier_name", ResourceType = typeof(Resources))]
internal class PrjRcDossier : KeyedEntity, IPrjRcDossier
{
    /// <summary>
    /// This matches the Entity_Column_name key that ResourceHelper builds for this column.
    /// </summary>
    [Display(Name = "PrjRcDossier_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }
}

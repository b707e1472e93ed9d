/*
 * Defines a rule entity that refers to one BufFolder: IsnFolder holds the foreign key and
 * BufFolder is the navigation EF Core resolves from it.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufRule : IKeyedEntity
{
    long? IsnFolder { get; set; }

    IBufFolder BufFolder { get; set; }
}

[Display(Name = "BufRule_name", ResourceType = typeof(Resources))]
internal class BufRule : KeyedEntity, IBufRule
{
    [Display(Name = "BufRule_IsnFolder_name", ResourceType = typeof(Resources))]
    public long? IsnFolder { get; set; }

    [ForeignKey(nameof(IsnFolder))]
    public BufFolder BufFolder { get; set; }

    /// <summary>
    /// Setting through the interface casts to BufFolder, so null is accepted but any other
    /// IBufFolder implementation throws InvalidCastException.
    /// </summary>
    IBufFolder IBufRule.BufFolder { get => BufFolder; set => BufFolder = (BufFolder)value; }
}

/*
 * Defines a link entity holding IsnFolder and IsnUser. IsnFolder is the foreign key behind the
 * BufFolder navigation, while IsnUser is a plain column with no relation declared.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufUserFolder : IKeyedEntity
{
    long? IsnFolder { get; set; }

    long? IsnUser { get; set; }

    IBufFolder BufFolder { get; set; }
}

[Display(Name = "BufUserFolder_name", ResourceType = typeof(Resources))]
internal class BufUserFolder : KeyedEntity, IBufUserFolder
{
    [Display(Name = "BufUserFolder_IsnFolder_name", ResourceType = typeof(Resources))]
    public long? IsnFolder { get; set; }

    [Display(Name = "BufUserFolder_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [ForeignKey(nameof(IsnFolder))]
    public BufFolder BufFolder { get; set; }

    /// <summary>
    /// The interface setter casts to the BufFolder class, so a value of another IBufFolder
    /// implementation fails with InvalidCastException; null passes through.
    /// </summary>
    IBufFolder IBufUserFolder.BufFolder { get => BufFolder; set => BufFolder = (BufFolder)value; }
}

/*
 * Maps a binary record keyed by IsnBlob, with an Extension string and raw Contents bytes. The
 * public IDeloBlob interface exposes the same three values that the internal DeloBlob class maps.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeloBlob : IKeyedEntity
{
    long IsnBlob { get; set; }

    string Extension { get; set; }

    byte[] Contents { get; set; }
}

[Display(Name = "DeloBlob_name", ResourceType = typeof(Resources))]
internal class DeloBlob : KeyedEntity, IDeloBlob
{
    /// <summary>
    /// The key is a non-nullable long, so a new instance starts with IsnBlob 0.
    /// </summary>
    [Display(Name = "DeloBlob_IsnBlob_name", ResourceType = typeof(Resources))]
    [Key]
    public long IsnBlob { get; set; }

    [Display(Name = "DeloBlob_Extension_name", ResourceType = typeof(Resources))]
    public string Extension { get; set; }

    [Display(Name = "DeloBlob_Contents_name", ResourceType = typeof(Resources))]
    public byte[] Contents { get; set; }
}

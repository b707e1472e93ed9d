/*
 * Maps a byte array to an IsnBlob key with no extension field, exposing both through the public
 * IDeloBlobContents interface over the internal DeloBlobContents class.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeloBlobContents : IKeyedEntity
{
    long IsnBlob { get; set; }

    byte[] Contents { get; set; }
}

[Display(Name = "DeloBlobContents_name", ResourceType = typeof(Resources))]
internal class DeloBlobContents : KeyedEntity, IDeloBlobContents
{
    /// <summary>
    /// Non-nullable, so an unset key reads as 0.
    /// </summary>
    [Display(Name = "DeloBlobContents_IsnBlob_name", ResourceType = typeof(Resources))]
    [Key]
    public long IsnBlob { get; set; }

    [Display(Name = "DeloBlobContents_Contents_name", ResourceType = typeof(Resources))]
    public byte[] Contents { get; set; }
}

/*
 * Maps a feed entry keyed by IslEvent that names an object by KindObject and a string ObjectId,
 * together with a Flags string.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEvntFeed : IKeyedEntity
{
    long? IslEvent { get; set; }

    long KindObject { get; set; }

    string ObjectId { get; set; }

    string Flags { get; set; }
}

[Display(Name = "EvntFeed_name", ResourceType = typeof(Resources))]
internal class EvntFeed : KeyedEntity, IEvntFeed
{
    [Display(Name = "EvntFeed_IslEvent_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IslEvent { get; set; }

    /// <summary>
    /// KindObject is non-nullable, so every entry carries a kind, which is 0 when none was set.
    /// ObjectId may still be null.
    /// </summary>
    [Display(Name = "EvntFeed_KindObject_name", ResourceType = typeof(Resources))]
    public long KindObject { get; set; }

    [Display(Name = "EvntFeed_ObjectId_name", ResourceType = typeof(Resources))]
    public string ObjectId { get; set; }

    [Display(Name = "EvntFeed_Flags_name", ResourceType = typeof(Resources))]
    public string Flags { get; set; }
}

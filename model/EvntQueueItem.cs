/*
 * Maps a queued event keyed by IsnEvntQueueItem. It names the subscription by IsnSubscription, the
 * event by a FeedEventKind from the platform middleware, and the object by KindObject and
 * ObjectId, along with DueDocgroup and Flags. Five numbered groups of slots, each with a nullable
 * long, string and DateTime, carry extra data whose meaning this type does not fix.
 * IsnSubscription is a plain value with no navigation to EvntSubscription.
 */
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEvntQueueItem : IKeyedEntity
{
    long IsnEvntQueueItem { get; set; }

    long IsnSubscription { get; set; }

    FeedEventKind KindEvent { get; set; }

    long KindObject { get; set; }

    string ObjectId { get; set; }

    string DueDocgroup { get; set; }

    string Flags { get; set; }

    long? DataI1 { get; set; }

    string DataS1 { get; set; }

    DateTime? DataD1 { get; set; }

    long? DataI2 { get; set; }

    string DataS2 { get; set; }

    DateTime? DataD2 { get; set; }

    long? DataI3 { get; set; }

    string DataS3 { get; set; }

    DateTime? DataD3 { get; set; }

    long? DataI4 { get; set; }

    string DataS4 { get; set; }

    DateTime? DataD4 { get; set; }

    long? DataI5 { get; set; }

    string DataS5 { get; set; }

    DateTime? DataD5 { get; set; }
}

[Display(Name = "EvntQueueItem_name", ResourceType = typeof(Resources))]
internal class EvntQueueItem : KeyedEntity, IEvntQueueItem
{
    /// <summary>
    /// The key, IsnSubscription, KindEvent and KindObject are non-nullable, unlike the keys in the
    /// other entities. A new item therefore starts with 0, or the enum's zero value, in each of
    /// them until it is set.
    /// </summary>
    [Display(Name = "EvntQueueItem_IsnEvntQueueItem_name", ResourceType = typeof(Resources))]
    [Key]
    public long IsnEvntQueueItem { get; set; }

    [Display(Name = "EvntQueueItem_IsnSubscription_name", ResourceType = typeof(Resources))]
    public long IsnSubscription { get; set; }

    /// <summary>
    /// KindEvent is typed as FeedEventKind rather than a number, so only that enum's values can be
    /// assigned without a cast.
    /// </summary>
    [Display(Name = "EvntQueueItem_KindEvent_name", ResourceType = typeof(Resources))]
    public FeedEventKind KindEvent { get; set; }

    [Display(Name = "EvntQueueItem_KindObject_name", ResourceType = typeof(Resources))]
    public long KindObject { get; set; }

    [Display(Name = "EvntQueueItem_ObjectId_name", ResourceType = typeof(Resources))]
    public string ObjectId { get; set; }

    [Display(Name = "EvntQueueItem_DueDocgroup_name", ResourceType = typeof(Resources))]
    public string DueDocgroup { get; set; }

    [Display(Name = "EvntQueueItem_Flags_name", ResourceType = typeof(Resources))]
    public string Flags { get; set; }

    /// <summary>
    /// The fifteen slots run DataI1, DataS1 and DataD1 through DataI5, DataS5 and DataD5. All of
    /// them are nullable, so any may be left empty, and this type gives no slot a fixed meaning.
    /// </summary>
    [Display(Name = "EvntQueueItem_DataI1_name", ResourceType = typeof(Resources))]
    public long? DataI1 { get; set; }

    [Display(Name = "EvntQueueItem_DataS1_name", ResourceType = typeof(Resources))]
    public string DataS1 { get; set; }

    [Display(Name = "EvntQueueItem_DataD1_name", ResourceType = typeof(Resources))]
    public DateTime? DataD1 { get; set; }

    [Display(Name = "EvntQueueItem_DataI2_name", ResourceType = typeof(Resources))]
    public long? DataI2 { get; set; }

    [Display(Name = "EvntQueueItem_DataS2_name", ResourceType = typeof(Resources))]
    public string DataS2 { get; set; }

    [Display(Name = "EvntQueueItem_DataD2_name", ResourceType = typeof(Resources))]
    public DateTime? DataD2 { get; set; }

    [Display(Name = "EvntQueueItem_DataI3_name", ResourceType = typeof(Resources))]
    public long? DataI3 { get; set; }

    [Display(Name = "EvntQueueItem_DataS3_name", ResourceType = typeof(Resources))]
    public string DataS3 { get; set; }

    [Display(Name = "EvntQueueItem_DataD3_name", ResourceType = typeof(Resources))]
    public DateTime? DataD3 { get; set; }

    [Display(Name = "EvntQueueItem_DataI4_name", ResourceType = typeof(Resources))]
    public long? DataI4 { get; set; }

    [Display(Name = "EvntQueueItem_DataS4_name", ResourceType = typeof(Resources))]
    public string DataS4 { get; set; }

    [Display(Name = "EvntQueueItem_DataD4_name", ResourceType = typeof(Resources))]
    public DateTime? DataD4 { get; set; }

    [Display(Name = "EvntQueueItem_DataI5_name", ResourceType = typeof(Resources))]
    public long? DataI5 { get; set; }

    [Display(Name = "EvntQueueItem_DataS5_name", ResourceType = typeof(Resources))]
    public string DataS5 { get; set; }

    [Display(Name = "EvntQueueItem_DataD5_name", ResourceType = typeof(Resources))]
    public DateTime? DataD5 { get; set; }
}

using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using System.ComponentModel.DataAnnotations;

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

internal class EvntQueueItem : KeyedEntity, IEvntQueueItem
{
    [Key]
    public long IsnEvntQueueItem { get; set; }

    public long IsnSubscription { get; set; }

    public FeedEventKind KindEvent { get; set; }

    public long KindObject { get; set; }

    public string ObjectId { get; set; }

    public string DueDocgroup { get; set; }

    public string Flags { get; set; }

    public long? DataI1 { get; set; }

    public string DataS1 { get; set; }

    public DateTime? DataD1 { get; set; }

    public long? DataI2 { get; set; }

    public string DataS2 { get; set; }

    public DateTime? DataD2 { get; set; }

    public long? DataI3 { get; set; }

    public string DataS3 { get; set; }

    public DateTime? DataD3 { get; set; }

    public long? DataI4 { get; set; }

    public string DataS4 { get; set; }

    public DateTime? DataD4 { get; set; }

    public long? DataI5 { get; set; }

    public string DataS5 { get; set; }

    public DateTime? DataD5 { get; set; }
}

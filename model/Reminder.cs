using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReminder : IKeyedEntity
{
    long? IsnReply { get; set; }

    IReply Reply { get; set; }
}

internal class Reminder : KeyedEntity, IReminder
{
    public long? IsnReply { get; set; }

    [ForeignKey(nameof(IsnReply))]
    public Reply Reply { get; set; }

    IReply IReminder.Reply { get => Reply; set => Reply = (Reply)value; }
}

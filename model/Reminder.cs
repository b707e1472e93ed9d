/*
 * Maps a Reminder row that belongs to one Reply through IsnReply and records who inserted, updated
 * and read it, and when, as nullable ids and dates. The key is IsnReminder; it is declared after
 * the other columns, and [Key] marks it wherever it sits. The Reply link reaches interface callers
 * through an explicit member that casts to the concrete Reply class.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReminder : IKeyedEntity
{
    long? IsnReply { get; set; }

    IReply Reply { get; set; }

    /// <summary>
    /// All audit ids and dates are nullable, so a row can carry none of them.
    /// </summary>
    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    long? IsnReminder { get; set; }

    DateTime? ReadDate { get; set; }

    long? ReadWho { get; set; }
}

[Display(Name = "Reminder_name", ResourceType = typeof(Resources))]
internal class Reminder : KeyedEntity, IReminder
{
    [Display(Name = "Reminder_IsnReply_name", ResourceType = typeof(Resources))]
    public long? IsnReply { get; set; }

    [ForeignKey(nameof(IsnReply))]
    public Reply Reply { get; set; }

    /// <summary>
    /// Setting an IReply that is not a Reply throws InvalidCastException, and null clears the link.
    /// </summary>
    IReply IReminder.Reply { get => Reply; set => Reply = (Reply)value; }

    [Display(Name = "Reminder_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "Reminder_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "Reminder_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "Reminder_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "Reminder_IsnReminder_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnReminder { get; set; }

    [Display(Name = "Reminder_ReadDate_name", ResourceType = typeof(Resources))]
    public DateTime? ReadDate { get; set; }

    [Display(Name = "Reminder_ReadWho_name", ResourceType = typeof(Resources))]
    public long? ReadWho { get; set; }
}

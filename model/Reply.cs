using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReply : IKeyedEntity
{
    long? IsnResolution { get; set; }

    long? IsnReply { get; set; }

    long? OrderExec { get; set; }

    ICollection<IReminder> Reminders { get; set; }

    IResolution Resolution { get; set; }

    ICollection<IRefFile> RefFiles { get; set; }

    string Due { get; set; }

    string ReplyText { get; set; }

    DateTime? ReplyDate { get; set; }

    long? IsnStatusReply { get; set; }

    long? MainFlag { get; set; }

    string Note { get; set; }

    DateTime? PlanDate { get; set; }

    long? Normative { get; set; }

    long? Exit { get; set; }

    IDepartment Department { get; set; }
}

[Display(Name = "Reply_name", ResourceType = typeof(Resources))]
internal class Reply : KeyedEntity, IReply
{
    [Display(Name = "Reply_IsnResolution_name", ResourceType = typeof(Resources))]
    public long? IsnResolution { get; set; }

    [Display(Name = "Reply_IsnReply_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnReply { get; set; }

    [Display(Name = "Reply_OrderExec_name", ResourceType = typeof(Resources))]
    public long? OrderExec { get; set; }

    public List<Reminder> Reminders { get; set; } = new();

    ICollection<IReminder> IReply.Reminders { get => new CollectionAdapter<Reminder, IReminder>(Reminders); set => Reminders = value?.Cast<Reminder>().ToList(); }

    [ForeignKey(nameof(IsnResolution))]
    public Resolution Resolution { get; set; }

    IResolution IReply.Resolution { get => Resolution; set => Resolution = (Resolution)value; }

    [ForeignKey("IsnRefDoc")]
    public List<RefFile> RefFiles { get; set; } = new();

    ICollection<IRefFile> IReply.RefFiles { get => new CollectionAdapter<RefFile, IRefFile>(RefFiles); set => RefFiles = value?.Cast<RefFile>().ToList(); }

    [Display(Name = "Reply_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "Reply_ReplyText_name", ResourceType = typeof(Resources))]
    public string ReplyText { get; set; }

    [Display(Name = "Reply_ReplyDate_name", ResourceType = typeof(Resources))]
    public DateTime? ReplyDate { get; set; }

    [Display(Name = "Reply_IsnStatusReply_name", ResourceType = typeof(Resources))]
    public long? IsnStatusReply { get; set; }

    [Display(Name = "Reply_MainFlag_name", ResourceType = typeof(Resources))]
    public long? MainFlag { get; set; }

    [Display(Name = "Reply_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "Reply_PlanDate_name", ResourceType = typeof(Resources))]
    public DateTime? PlanDate { get; set; }

    [Display(Name = "Reply_Normative_name", ResourceType = typeof(Resources))]
    public long? Normative { get; set; }

    [Display(Name = "Reply_Exit_name", ResourceType = typeof(Resources))]
    public long? Exit { get; set; }

    [NotMapped]
    public IDepartment Department { get; set; }
}

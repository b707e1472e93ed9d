using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjEndorseTask : IProcessTask
{
    long? KindObj { get; set; }

    long? IsnObj { get; set; }

    long? IsnPrjVisaSign { get; set; }

    IPrjVisaSign PrjVisaSign { get; set; }

    long? IsnProcessTask { get; set; }

    IKeyedEntity Owner { get; set; }

    IProcessTask ParentTask { get; set; }

    ICollection<IProcessTaskCompetitor> ProcessTaskCompetitors { get; set; }
}

[Display(Name = "PrjEndorseTask_name", ResourceType = typeof(Resources))]
internal class PrjEndorseTask : KeyedEntity, IPrjEndorseTask
{
    [Display(Name = "PrjEndorseTask_KindObj_name", ResourceType = typeof(Resources))]
    public long? KindObj { get; set; }

    [Display(Name = "PrjEndorseTask_IsnObj_name", ResourceType = typeof(Resources))]
    public long? IsnObj { get; set; }

    [Display(Name = "PrjEndorseTask_IsnPrjVisaSign_name", ResourceType = typeof(Resources))]
    public long? IsnPrjVisaSign { get; set; }

    [ForeignKey(nameof(IsnPrjVisaSign))]
    public PrjVisaSign PrjVisaSign { get; set; }

    IPrjVisaSign IPrjEndorseTask.PrjVisaSign { get => PrjVisaSign; set => PrjVisaSign = (PrjVisaSign)value; }

    [Display(Name = "PrjEndorseTask_IsnProcessTask_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnProcessTask { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    [ForeignKey(nameof(IsnParentTask))]
    public ProcessTask ParentTask { get; set; }

    IProcessTask IPrjEndorseTask.ParentTask { get => ParentTask; set => ParentTask = (ProcessTask)value; }

    [ForeignKey("IsnProcessTask")]
    public List<ProcessTaskCompetitor> ProcessTaskCompetitors { get; set; } = new();

    ICollection<IProcessTaskCompetitor> IPrjEndorseTask.ProcessTaskCompetitors { get => new CollectionAdapter<ProcessTaskCompetitor, IProcessTaskCompetitor>(ProcessTaskCompetitors); set => ProcessTaskCompetitors = value?.Cast<ProcessTaskCompetitor>().ToList(); }

    [Display(Name = "PrjEndorseTask_IsnTaskStatus_name", ResourceType = typeof(Resources))]
    public long? IsnTaskStatus { get; set; }

    [Display(Name = "PrjEndorseTask_IsnExec_name", ResourceType = typeof(Resources))]
    public long? IsnExec { get; set; }

    [Display(Name = "PrjEndorseTask_IsnInstanceComponentParamExec_name", ResourceType = typeof(Resources))]
    public long? IsnInstanceComponentParamExec { get; set; }

    [Display(Name = "PrjEndorseTask_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "PrjEndorseTask_PlanDate_name", ResourceType = typeof(Resources))]
    public DateTime? PlanDate { get; set; }

    [Display(Name = "PrjEndorseTask_IsnParentTask_name", ResourceType = typeof(Resources))]
    public long? IsnParentTask { get; set; }

    [Display(Name = "PrjEndorseTask_IsCompetitive_name", ResourceType = typeof(Resources))]
    public long? IsCompetitive { get; set; }

    [Display(Name = "PrjEndorseTask_AutoCompleteParentTask_name", ResourceType = typeof(Resources))]
    public bool? AutoCompleteParentTask { get; set; }

    [Display(Name = "PrjEndorseTask_ApplyEds_name", ResourceType = typeof(Resources))]
    public long? ApplyEds { get; set; }

    [Display(Name = "PrjEndorseTask_AllowFileChange_name", ResourceType = typeof(Resources))]
    public long? AllowFileChange { get; set; }

    [Display(Name = "PrjEndorseTask_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "PrjEndorseTask_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }
}

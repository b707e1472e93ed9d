using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProcessTask : IKeyedEntity
{
    long? KindObj { get; set; }

    long? IsnObj { get; set; }

    long? IsnProcessTask { get; set; }

    IKeyedEntity Owner { get; set; }

    long? IsnTaskStatus { get; set; }

    long? IsnExec { get; set; }

    long? IsnInstanceComponentParamExec { get; set; }

    string Note { get; set; }

    DateTime? PlanDate { get; set; }
}

[Display(Name = "ProcessTask_name", ResourceType = typeof(Resources))]
internal class ProcessTask : KeyedEntity, IProcessTask
{
    [Display(Name = "ProcessTask_KindObj_name", ResourceType = typeof(Resources))]
    public long? KindObj { get; set; }

    [Display(Name = "ProcessTask_IsnObj_name", ResourceType = typeof(Resources))]
    public long? IsnObj { get; set; }

    [Display(Name = "ProcessTask_IsnProcessTask_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnProcessTask { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    [Display(Name = "ProcessTask_IsnTaskStatus_name", ResourceType = typeof(Resources))]
    public long? IsnTaskStatus { get; set; }

    [Display(Name = "ProcessTask_IsnExec_name", ResourceType = typeof(Resources))]
    public long? IsnExec { get; set; }

    [Display(Name = "ProcessTask_IsnInstanceComponentParamExec_name", ResourceType = typeof(Resources))]
    public long? IsnInstanceComponentParamExec { get; set; }

    [Display(Name = "ProcessTask_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "ProcessTask_PlanDate_name", ResourceType = typeof(Resources))]
    public DateTime? PlanDate { get; set; }
}

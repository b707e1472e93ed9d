/*
 * Defines a stored task entity, keyed by IsnProcessTask, with a self-referencing ParentTask
 * navigation bound to IsnParentTask. It also holds a list of ProcessTaskCompetitor rows that point
 * back at it. These two navigations exist only on the internal class, so code holding an
 * IProcessTask sees the parent only as the IsnParentTask number. KindObj and IsnObj are stored as
 * plain numbers with no navigation, and Owner is an unmapped slot for any keyed entity.
 */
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

    long? IsnParentTask { get; set; }

    long? IsCompetitive { get; set; }

    bool? AutoCompleteParentTask { get; set; }

    long? ApplyEds { get; set; }

    long? AllowFileChange { get; set; }

    long? UpdWho { get; set; }

    DateTime? UpdDate { get; set; }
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

    /// <summary>
    /// Owner is not mapped, so it is null on tasks loaded by the context until other code fills it.
    /// </summary>
    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    // A task's parent and a competitor's task may be a task of any kind.
    [ForeignKey(nameof(IsnParentTask))]
    public ProcessTask ParentTask { get; set; }

    /// <summary>
    /// This is declared as the inverse of ProcessTaskCompetitor.ProcessTask, so EF Core treats the
    /// two as one relationship. The list starts empty, so a task with no competitors yields an
    /// empty list rather than null.
    /// </summary>
    [InverseProperty(nameof(ProcessTaskCompetitor.ProcessTask))]
    public List<ProcessTaskCompetitor> ProcessTaskCompetitors { get; set; } = new();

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

    /// <summary>
    /// This holds the parent task's id and is the column ParentTask is bound to; null means no
    /// parent is linked.
    /// </summary>
    [Display(Name = "ProcessTask_IsnParentTask_name", ResourceType = typeof(Resources))]
    public long? IsnParentTask { get; set; }

    [Display(Name = "ProcessTask_IsCompetitive_name", ResourceType = typeof(Resources))]
    public long? IsCompetitive { get; set; }

    /// <summary>
    /// Unlike the long flag columns around it, this one is a nullable bool, so it has three states:
    /// true, false and unset.
    /// </summary>
    [Display(Name = "ProcessTask_AutoCompleteParentTask_name", ResourceType = typeof(Resources))]
    public bool? AutoCompleteParentTask { get; set; }

    [Display(Name = "ProcessTask_ApplyEds_name", ResourceType = typeof(Resources))]
    public long? ApplyEds { get; set; }

    [Display(Name = "ProcessTask_AllowFileChange_name", ResourceType = typeof(Resources))]
    public long? AllowFileChange { get; set; }

    [Display(Name = "ProcessTask_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "ProcessTask_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }
}

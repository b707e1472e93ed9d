/*
 * Extends ProcessTask with a preparation task tied to a project executor and a set of rights.
 * KindObj, IsnObj, IsnProcessTask and Owner are repeated on the interface but declared nowhere in
 * this class, so members inherited from ProcessTask implement them. ParentTask and
 * ProcessTaskCompetitors are implemented explicitly to convert between interface and concrete
 * types. The seven Can* properties are nullable PrepTaskRightAssignType values, so each right can
 * also be left unset as null.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjPrepTask : IProcessTask
{
    long? KindObj { get; set; }

    long? IsnObj { get; set; }

    long? IsnProcessTask { get; set; }

    IKeyedEntity Owner { get; set; }

    IProcessTask ParentTask { get; set; }

    ICollection<IProcessTaskCompetitor> ProcessTaskCompetitors { get; set; }

    long? IsnPrjExec { get; set; }

    IPrjExec PrjExec { get; set; }

    PrepTaskRightAssignType? CanManageExec { get; set; }

    PrepTaskRightAssignType? CanManageSign { get; set; }

    PrepTaskRightAssignType? CanManageProcess { get; set; }

    PrepTaskRightAssignType? CanManageEndorse { get; set; }

    PrepTaskRightAssignType? CanWorkWithPrj { get; set; }

    PrepTaskRightAssignType? CanWorkWithFiles { get; set; }

    PrepTaskRightAssignType? CanReadPrjRc { get; set; }
}

[Display(Name = "PrjPrepTask_name", ResourceType = typeof(Resources))]
internal class PrjPrepTask : ProcessTask, IPrjPrepTask
{
    /// <summary>
    /// The setter casts to ProcessTask and throws for other IProcessTask implementations.
    /// </summary>
    IProcessTask IPrjPrepTask.ParentTask { get => ParentTask; set => ParentTask = (ProcessTask)value; }

    /// <summary>
    /// Each read wraps the inherited list in a new CollectionAdapter. A write copies the incoming
    /// items into a fresh List&lt;ProcessTaskCompetitor&gt; with Cast, which throws on any element
    /// that is not a ProcessTaskCompetitor. Assigning null sets the list to null.
    /// </summary>
    ICollection<IProcessTaskCompetitor> IPrjPrepTask.ProcessTaskCompetitors { get => new CollectionAdapter<ProcessTaskCompetitor, IProcessTaskCompetitor>(ProcessTaskCompetitors); set => ProcessTaskCompetitors = value?.Cast<ProcessTaskCompetitor>().ToList(); }

    [Display(Name = "PrjPrepTask_IsnPrjExec_name", ResourceType = typeof(Resources))]
    public long? IsnPrjExec { get; set; }

    /// <summary>
    /// IsnPrjExec holds the key of the PrjExec this task belongs to.
    /// </summary>
    [ForeignKey(nameof(IsnPrjExec))]
    public PrjExec PrjExec { get; set; }

    IPrjExec IPrjPrepTask.PrjExec { get => PrjExec; set => PrjExec = (PrjExec)value; }

    /// <summary>
    /// The right columns below share one pattern: a nullable enum with a Display name, and no logic
    /// in the class.
    /// </summary>
    [Display(Name = "PrjPrepTask_CanManageExec_name", ResourceType = typeof(Resources))]
    public PrepTaskRightAssignType? CanManageExec { get; set; }

    [Display(Name = "PrjPrepTask_CanManageSign_name", ResourceType = typeof(Resources))]
    public PrepTaskRightAssignType? CanManageSign { get; set; }

    [Display(Name = "PrjPrepTask_CanManageProcess_name", ResourceType = typeof(Resources))]
    public PrepTaskRightAssignType? CanManageProcess { get; set; }

    [Display(Name = "PrjPrepTask_CanManageEndorse_name", ResourceType = typeof(Resources))]
    public PrepTaskRightAssignType? CanManageEndorse { get; set; }

    [Display(Name = "PrjPrepTask_CanWorkWithPrj_name", ResourceType = typeof(Resources))]
    public PrepTaskRightAssignType? CanWorkWithPrj { get; set; }

    [Display(Name = "PrjPrepTask_CanWorkWithFiles_name", ResourceType = typeof(Resources))]
    public PrepTaskRightAssignType? CanWorkWithFiles { get; set; }

    [Display(Name = "PrjPrepTask_CanReadPrjRc_name", ResourceType = typeof(Resources))]
    public PrepTaskRightAssignType? CanReadPrjRc { get; set; }
}

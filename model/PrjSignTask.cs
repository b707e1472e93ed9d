/*
 * Extends ProcessTask with a signing task linked to one visa/sign row through IsnPrjVisaSign. The
 * interface repeats KindObj, IsnObj, IsnProcessTask and Owner, which the inherited ProcessTask
 * members implement. ParentTask and ProcessTaskCompetitors are implemented explicitly, with casts
 * to the concrete types.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjSignTask : IProcessTask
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

[Display(Name = "PrjSignTask_name", ResourceType = typeof(Resources))]
internal class PrjSignTask : ProcessTask, IPrjSignTask
{
    [Display(Name = "PrjSignTask_IsnPrjVisaSign_name", ResourceType = typeof(Resources))]
    public long? IsnPrjVisaSign { get; set; }

    /// <summary>
    /// PrjVisaSign is loaded through IsnPrjVisaSign.
    /// </summary>
    [ForeignKey(nameof(IsnPrjVisaSign))]
    public PrjVisaSign PrjVisaSign { get; set; }

    IPrjVisaSign IPrjSignTask.PrjVisaSign { get => PrjVisaSign; set => PrjVisaSign = (PrjVisaSign)value; }

    /// <summary>
    /// Casts to ProcessTask; other IProcessTask implementations throw.
    /// </summary>
    IProcessTask IPrjSignTask.ParentTask { get => ParentTask; set => ParentTask = (ProcessTask)value; }

    /// <summary>
    /// Each read wraps the competitor list in a new adapter. A write copies the items into a new
    /// list and throws on any element that is not a ProcessTaskCompetitor; null clears the list to
    /// null.
    /// </summary>
    ICollection<IProcessTaskCompetitor> IPrjSignTask.ProcessTaskCompetitors { get => new CollectionAdapter<ProcessTaskCompetitor, IProcessTaskCompetitor>(ProcessTaskCompetitors); set => ProcessTaskCompetitors = value?.Cast<ProcessTaskCompetitor>().ToList(); }
}

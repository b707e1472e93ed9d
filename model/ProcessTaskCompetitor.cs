/*
 * Defines a link row, keyed by IsnProcessTaskCompetitor, that ties one ProcessTask through
 * IsnProcessTask to one Department through IsnExec. ProcessTask.ProcessTaskCompetitors is declared
 * as the inverse of this ProcessTask navigation, so these rows make up that task's list.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProcessTaskCompetitor : IKeyedEntity
{
    long? IsnProcessTask { get; set; }

    IProcessTask ProcessTask { get; set; }

    long? IsnProcessTaskCompetitor { get; set; }

    long? IsnExec { get; set; }

    IDepartment Exec { get; set; }
}

[Display(Name = "ProcessTaskCompetitor_name", ResourceType = typeof(Resources))]
internal class ProcessTaskCompetitor : KeyedEntity, IProcessTaskCompetitor
{
    [Display(Name = "ProcessTaskCompetitor_IsnProcessTask_name", ResourceType = typeof(Resources))]
    public long? IsnProcessTask { get; set; }

    [ForeignKey(nameof(IsnProcessTask))]
    public ProcessTask ProcessTask { get; set; }

    /// <summary>
    /// Through the interface, only a ProcessTask or null can be assigned; any other IProcessTask
    /// implementation fails the cast.
    /// </summary>
    IProcessTask IProcessTaskCompetitor.ProcessTask { get => ProcessTask; set => ProcessTask = (ProcessTask)value; }

    [Display(Name = "ProcessTaskCompetitor_IsnProcessTaskCompetitor_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnProcessTaskCompetitor { get; set; }

    [Display(Name = "ProcessTaskCompetitor_IsnExec_name", ResourceType = typeof(Resources))]
    public long? IsnExec { get; set; }

    [ForeignKey(nameof(IsnExec))]
    public Department Exec { get; set; }

    IDepartment IProcessTaskCompetitor.Exec { get => Exec; set => Exec = (Department)value; }
}

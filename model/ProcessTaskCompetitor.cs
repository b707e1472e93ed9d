using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProcessTaskCompetitor : IKeyedEntity
{
    long? IsnProcessTask { get; set; }

    IProcessTask ProcessTask { get; set; }
}

internal class ProcessTaskCompetitor : KeyedEntity, IProcessTaskCompetitor
{
    public long? IsnProcessTask { get; set; }

    [ForeignKey(nameof(IsnProcessTask))]
    public ProcessTask ProcessTask { get; set; }

    IProcessTask IProcessTaskCompetitor.ProcessTask { get => ProcessTask; set => ProcessTask = (ProcessTask)value; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProcessTask : IKeyedEntity
{
    long? KindObj { get; set; }

    long? IsnObj { get; set; }

    long? IsnProcessTask { get; set; }

    IKeyedEntity Owner { get; set; }
}

internal class ProcessTask : KeyedEntity, IProcessTask
{
    public long? KindObj { get; set; }

    public long? IsnObj { get; set; }

    [Key]
    public long? IsnProcessTask { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchView : IKeyedEntity
{
    long? IsnView { get; set; }
}

internal class SrchView : KeyedEntity, ISrchView
{
    public long? IsnView { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufMessageFields : IKeyedEntity
{
    long? IsnMessage { get; set; }

    IBufMessage BufMessage { get; set; }
}

[Display(Name = "BufMessageFields_name", ResourceType = typeof(Resources))]
internal class BufMessageFields : KeyedEntity, IBufMessageFields
{
    [Display(Name = "BufMessageFields_IsnMessage_name", ResourceType = typeof(Resources))]
    public long? IsnMessage { get; set; }

    [ForeignKey(nameof(IsnMessage))]
    public BufMessage BufMessage { get; set; }

    IBufMessage IBufMessageFields.BufMessage { get => BufMessage; set => BufMessage = (BufMessage)value; }
}

/*
 * Entity holding only a nullable IsnUser, exposed through ISttextControl and labelled from the
 * Resources class; it declares no [Key] attribute and no navigation.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttextControl : IKeyedEntity
{
    long? IsnUser { get; set; }
}

[Display(Name = "SttextControl_name", ResourceType = typeof(Resources))]
internal class SttextControl : KeyedEntity, ISttextControl
{
    [Display(Name = "SttextControl_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }
}

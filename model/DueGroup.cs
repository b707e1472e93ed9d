/*
 * Maps a plain pair of strings, Due and Kind, exposed through IDueGroup with localized display
 * names and no navigation to other types.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDueGroup : IKeyedEntity
{
    string Due { get; set; }

    string Kind { get; set; }
}

[Display(Name = "DueGroup_name", ResourceType = typeof(Resources))]
internal class DueGroup : KeyedEntity, IDueGroup
{
    [Display(Name = "DueGroup_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "DueGroup_Kind_name", ResourceType = typeof(Resources))]
    public string Kind { get; set; }
}

/*
 * Row model that stores one string Value for each pair of IsnDocgroup and DefaultId.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjDefaultValue : IKeyedEntity
{
    long? IsnDocgroup { get; set; }

    string DefaultId { get; set; }

    string Value { get; set; }
}

/// <summary>
/// The composite primary key lets one IsnDocgroup hold many DefaultId entries, but each pair
/// appears once. Writing the same pair again is a duplicate key, not a second value.
/// </summary>
[Display(Name = "PrjDefaultValue_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnDocgroup), nameof(DefaultId))]
internal class PrjDefaultValue : KeyedEntity, IPrjDefaultValue
{
    [Display(Name = "PrjDefaultValue_IsnDocgroup_name", ResourceType = typeof(Resources))]
    public long? IsnDocgroup { get; set; }

    [Display(Name = "PrjDefaultValue_DefaultId_name", ResourceType = typeof(Resources))]
    public string DefaultId { get; set; }

    [Display(Name = "PrjDefaultValue_Value_name", ResourceType = typeof(Resources))]
    public string Value { get; set; }
}

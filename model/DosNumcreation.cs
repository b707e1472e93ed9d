/*
 * Maps a row identified by the combination of BaseId, YearNumber and CurrentNumber, with a UserId
 * stored alongside. Callers use it through IDosNumcreation.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosNumcreation : IKeyedEntity
{
    string BaseId { get; set; }

    long? YearNumber { get; set; }

    long? CurrentNumber { get; set; }

    string UserId { get; set; }
}

/// <summary>
/// PrimaryKey makes these three values together the identity, in that order. The same CurrentNumber
/// may therefore recur under another BaseId or YearNumber, and UserId plays no part in uniqueness.
/// </summary>
[Display(Name = "DosNumcreation_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(BaseId), nameof(YearNumber), nameof(CurrentNumber))]
internal class DosNumcreation : KeyedEntity, IDosNumcreation
{
    [Display(Name = "DosNumcreation_BaseId_name", ResourceType = typeof(Resources))]
    public string BaseId { get; set; }

    [Display(Name = "DosNumcreation_YearNumber_name", ResourceType = typeof(Resources))]
    public long? YearNumber { get; set; }

    [Display(Name = "DosNumcreation_CurrentNumber_name", ResourceType = typeof(Resources))]
    public long? CurrentNumber { get; set; }

    [Display(Name = "DosNumcreation_UserId_name", ResourceType = typeof(Resources))]
    public string UserId { get; set; }
}

/*
 * Stores numbers handed out for a document group within a year and numbering base. The whole row
 * is the key: the EF Core PrimaryKey attribute combines IsnDocgroup, YearNumber, CurrentNumber and
 * IsnNumBase, so each issued number becomes its own row, and the same four values cannot be stored
 * twice. UserId sits outside the key and is a plain string.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjNumcreation : IKeyedEntity
{
    long? IsnDocgroup { get; set; }

    long? YearNumber { get; set; }

    long? CurrentNumber { get; set; }

    long? IsnNumBase { get; set; }

    string UserId { get; set; }
}

[Display(Name = "PrjNumcreation_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnDocgroup), nameof(YearNumber), nameof(CurrentNumber), nameof(IsnNumBase))]
internal class PrjNumcreation : KeyedEntity, IPrjNumcreation
{
    [Display(Name = "PrjNumcreation_IsnDocgroup_name", ResourceType = typeof(Resources))]
    public long? IsnDocgroup { get; set; }

    [Display(Name = "PrjNumcreation_YearNumber_name", ResourceType = typeof(Resources))]
    public long? YearNumber { get; set; }

    [Display(Name = "PrjNumcreation_CurrentNumber_name", ResourceType = typeof(Resources))]
    public long? CurrentNumber { get; set; }

    [Display(Name = "PrjNumcreation_IsnNumBase_name", ResourceType = typeof(Resources))]
    public long? IsnNumBase { get; set; }

    [Display(Name = "PrjNumcreation_UserId_name", ResourceType = typeof(Resources))]
    public string UserId { get; set; }
}

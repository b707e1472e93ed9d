/*
 * Defines the CaCategory entity: a row keyed by IsnCaCategory that carries CaSerial and CaSubject
 * strings and an IsnEdsCategory number, all mapped as plain columns with no navigations.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICaCategory : IKeyedEntity
{
    long? IsnCaCategory { get; set; }

    string CaSerial { get; set; }

    string CaSubject { get; set; }

    long? IsnEdsCategory { get; set; }
}

[Display(Name = "CaCategory_name", ResourceType = typeof(Resources))]
internal class CaCategory : KeyedEntity, ICaCategory
{
    /// <summary>
    /// [Key] makes IsnCaCategory the primary key; EF Core treats a key as required even though its
    /// CLR type is nullable.
    /// </summary>
    [Display(Name = "CaCategory_IsnCaCategory_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCaCategory { get; set; }

    [Display(Name = "CaCategory_CaSerial_name", ResourceType = typeof(Resources))]
    public string CaSerial { get; set; }

    [Display(Name = "CaCategory_CaSubject_name", ResourceType = typeof(Resources))]
    public string CaSubject { get; set; }

    [Display(Name = "CaCategory_IsnEdsCategory_name", ResourceType = typeof(Resources))]
    public long? IsnEdsCategory { get; set; }
}

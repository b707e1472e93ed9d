/*
 * Records a return of a project record, with a reason and a date. IsnPrj is the foreign key behind
 * PrjRc, and the row is paired with PrjRc.PrjReturns, so one project can have many returns, each
 * keyed by IsnPrjReturn.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjReturn : IKeyedEntity
{
    long? IsnPrj { get; set; }

    string Reason { get; set; }

    long? IsnPrjReturn { get; set; }

    DateTime? ReturnDate { get; set; }

    IPrjRc PrjRc { get; set; }
}

[Display(Name = "PrjReturn_name", ResourceType = typeof(Resources))]
internal class PrjReturn : KeyedEntity, IPrjReturn
{
    [Display(Name = "PrjReturn_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }

    [Display(Name = "PrjReturn_Reason_name", ResourceType = typeof(Resources))]
    public string Reason { get; set; }

    [Display(Name = "PrjReturn_IsnPrjReturn_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPrjReturn { get; set; }

    [Display(Name = "PrjReturn_ReturnDate_name", ResourceType = typeof(Resources))]
    public DateTime? ReturnDate { get; set; }

    /// <summary>
    /// Loaded through IsnPrj; PrjRc.PrjReturns lists the same rows from the other side.
    /// </summary>
    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjReturn.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }
}

/*
 * Entity keyed by IsnTempRc that carries insert/update audit columns, an IslSid value, an
 * ExpirationDate and an in-memory RefFiles collection. Unlike the mapped collections elsewhere in
 * this model, RefFiles is held directly as ICollection<IRefFile>, with no concrete list or adapter
 * behind it.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ITempRc : IKeyedEntity
{
    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    long? IsnTempRc { get; set; }

    long? IslSid { get; set; }

    DateTime? ExpirationDate { get; set; }

    ICollection<IRefFile> RefFiles { get; set; }
}

[Display(Name = "TempRc_name", ResourceType = typeof(Resources))]
internal class TempRc : KeyedEntity, ITempRc
{
    [Display(Name = "TempRc_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "TempRc_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "TempRc_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "TempRc_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "TempRc_IsnTempRc_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnTempRc { get; set; }

    [Display(Name = "TempRc_IslSid_name", ResourceType = typeof(Resources))]
    public long? IslSid { get; set; }

    [Display(Name = "TempRc_ExpirationDate_name", ResourceType = typeof(Resources))]
    public DateTime? ExpirationDate { get; set; }

    /// <summary>
    /// [NotMapped] keeps EF Core from storing or loading RefFiles, so each new instance starts with
    /// an empty List that holds only what code adds to it.
    /// </summary>
    [NotMapped]
    public ICollection<IRefFile> RefFiles { get; set; } = new List<IRefFile>();
}

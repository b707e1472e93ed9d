/*
 * Maps a document's membership in a Ufolder: which document (IsnRefDoc, KindDoc), which folder
 * (IsnRefUfolder), and who and when inserted, updated and created it. The row's own identity is
 * Isn, not the folder id. The folder is reachable through a navigation, while the document and
 * user ids stay bare numbers.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefUfolder : IKeyedEntity
{
    long? IsnRefUfolder { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    long? IsnRefDoc { get; set; }

    long? KindDoc { get; set; }

    long? CreateWho { get; set; }

    DateTime? CreateDate { get; set; }

    IUfolder Ufolder { get; set; }

    long? Isn { get; set; }
}

[Display(Name = "RefUfolder_name", ResourceType = typeof(Resources))]
internal class RefUfolder : KeyedEntity, IRefUfolder
{
    /// <summary>
    /// Despite its name, IsnRefUfolder is not the key. It is the foreign key column for the Ufolder
    /// navigation declared further down.
    /// </summary>
    [Display(Name = "RefUfolder_IsnRefUfolder_name", ResourceType = typeof(Resources))]
    public long? IsnRefUfolder { get; set; }

    /// <summary>
    /// InsWho, UpdWho and CreateWho are bare nullable ids with no navigation. Nothing in this class
    /// fills them or the matching dates.
    /// </summary>
    [Display(Name = "RefUfolder_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "RefUfolder_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "RefUfolder_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "RefUfolder_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    /// <summary>
    /// IsnRefDoc has no ForeignKey attribute or navigation here, so no relationship to a document
    /// is mapped from it.
    /// </summary>
    [Display(Name = "RefUfolder_IsnRefDoc_name", ResourceType = typeof(Resources))]
    public long? IsnRefDoc { get; set; }

    [Display(Name = "RefUfolder_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "RefUfolder_CreateWho_name", ResourceType = typeof(Resources))]
    public long? CreateWho { get; set; }

    [Display(Name = "RefUfolder_CreateDate_name", ResourceType = typeof(Resources))]
    public DateTime? CreateDate { get; set; }

    /// <summary>
    /// Several rows may share one IsnRefUfolder, so one folder can hold many documents.
    /// </summary>
    [ForeignKey(nameof(IsnRefUfolder))]
    public Ufolder Ufolder { get; set; }

    IUfolder IRefUfolder.Ufolder { get => Ufolder; set => Ufolder = (Ufolder)value; }

    /// <summary>
    /// Isn is the primary key of this row, held as a nullable long. EF Core still needs a value
    /// before it tracks the entity.
    /// </summary>
    [Display(Name = "RefUfolder_Isn_name", ResourceType = typeof(Resources))]
    [Key]
    public long? Isn { get; set; }
}

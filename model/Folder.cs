/*
 * Maps a Folder row that belongs to one cabinet: IsnCabinet holds the cabinet key, and Cabinet is
 * the navigation EF Core fills from it. FolderKind is a nullable CabinetFolderKind enum, and
 * UserCount is a nullable number.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFolder : IKeyedEntity
{
    long? IsnFolder { get; set; }

    CabinetFolderKind? FolderKind { get; set; }

    long? UserCount { get; set; }

    long IsnCabinet { get; set; }

    ICabinet Cabinet { get; set; }
}

[Display(Name = "Folder_name", ResourceType = typeof(Resources))]
internal class Folder : KeyedEntity, IFolder
{
    [Display(Name = "Folder_IsnFolder_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnFolder { get; set; }

    [Display(Name = "Folder_FolderKind_name", ResourceType = typeof(Resources))]
    public CabinetFolderKind? FolderKind { get; set; }

    [Display(Name = "Folder_UserCount_name", ResourceType = typeof(Resources))]
    public long? UserCount { get; set; }

    [Display(Name = "Folder_IsnCabinet_name", ResourceType = typeof(Resources))]
    public long IsnCabinet { get; set; }

    /// <summary>
    /// Cabinet is joined through IsnCabinet; because IsnCabinet is a non-nullable long, EF Core
    /// treats this relationship as required, so every folder row names a cabinet.
    /// </summary>
    [ForeignKey(nameof(IsnCabinet))]
    public Cabinet Cabinet { get; set; }

    /// <summary>
    /// The setter casts to Cabinet, so assigning any other ICabinet implementation throws
    /// InvalidCastException; null passes the cast and clears the navigation.
    /// </summary>
    ICabinet IFolder.Cabinet { get => Cabinet; set => Cabinet = (Cabinet)value; }
}

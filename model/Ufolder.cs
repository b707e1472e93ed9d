/*
 * Entity for a folder row with an owner IsnUser, a FolderName, a FolderKind value and create and
 * edit dates. UfolderAccess rows point at it to grant rights to each grantee.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUfolder : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnRefUfolder { get; set; }

    string FolderName { get; set; }

    UserFolderKind? FolderKind { get; set; }

    DateTime? CreateDate { get; set; }

    DateTime? EditDate { get; set; }
}

[Display(Name = "Ufolder_name", ResourceType = typeof(Resources))]
internal class Ufolder : KeyedEntity, IUfolder
{
    [Display(Name = "Ufolder_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    /// <summary>
    /// The primary key is IsnRefUfolder, not IsnUser, so UfolderAccess.IsnUfolder refers to this
    /// value through its Ufolder navigation.
    /// </summary>
    [Display(Name = "Ufolder_IsnRefUfolder_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefUfolder { get; set; }

    [Display(Name = "Ufolder_FolderName_name", ResourceType = typeof(Resources))]
    public string FolderName { get; set; }

    /// <summary>
    /// FolderKind is a nullable UserFolderKind, so a row may carry no kind at all.
    /// </summary>
    [Display(Name = "Ufolder_FolderKind_name", ResourceType = typeof(Resources))]
    public UserFolderKind? FolderKind { get; set; }

    [Display(Name = "Ufolder_CreateDate_name", ResourceType = typeof(Resources))]
    public DateTime? CreateDate { get; set; }

    [Display(Name = "Ufolder_EditDate_name", ResourceType = typeof(Resources))]
    public DateTime? EditDate { get; set; }
}

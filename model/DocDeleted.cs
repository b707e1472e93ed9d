/*
 * Maps a row keyed by the non-nullable IsnDoc, holding DueDocgroup, FreeNum, DocDate, DelDate,
 * Reason and IsnUserDel. IsnUserDel is the foreign key that loads the UserCl navigation UserDel,
 * which the interface exposes as IUserCl.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocDeleted : IKeyedEntity
{
    long IsnDoc { get; set; }

    string DueDocgroup { get; set; }

    string FreeNum { get; set; }

    DateTime? DocDate { get; set; }

    DateTime? DelDate { get; set; }

    string Reason { get; set; }

    long? IsnUserDel { get; set; }

    IUserCl UserDel { get; set; }
}

[Display(Name = "DocDeleted_name", ResourceType = typeof(Resources))]
internal class DocDeleted : KeyedEntity, IDocDeleted
{
    /// <summary>
    /// A long rather than long?, so an unset key reads as 0 and a stored row always has a value.
    /// </summary>
    [Display(Name = "DocDeleted_IsnDoc_name", ResourceType = typeof(Resources))]
    [Key]
    public long IsnDoc { get; set; }

    [Display(Name = "DocDeleted_DueDocgroup_name", ResourceType = typeof(Resources))]
    public string DueDocgroup { get; set; }

    [Display(Name = "DocDeleted_FreeNum_name", ResourceType = typeof(Resources))]
    public string FreeNum { get; set; }

    [Display(Name = "DocDeleted_DocDate_name", ResourceType = typeof(Resources))]
    public DateTime? DocDate { get; set; }

    [Display(Name = "DocDeleted_DelDate_name", ResourceType = typeof(Resources))]
    public DateTime? DelDate { get; set; }

    [Display(Name = "DocDeleted_Reason_name", ResourceType = typeof(Resources))]
    public string Reason { get; set; }

    /// <summary>
    /// Nullable, so a row may have no user; UserDel then stays null.
    /// </summary>
    [Display(Name = "DocDeleted_IsnUserDel_name", ResourceType = typeof(Resources))]
    public long? IsnUserDel { get; set; }

    [ForeignKey(nameof(IsnUserDel))]
    public UserCl UserDel { get; set; }

    /// <summary>
    /// Only a UserCl can be assigned through the interface; another IUserCl implementation throws
    /// InvalidCastException.
    /// </summary>
    IUserCl IDocDeleted.UserDel { get => UserDel; set => UserDel = (UserCl)value; }
}

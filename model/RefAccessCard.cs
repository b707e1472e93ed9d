/*
 * Defines an entity keyed by IsnRefAccessCard that points at one DocRc through IsnDoc. Alongside
 * that link it stores a Due string, a KindDoc number and a Hold number.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefAccessCard : IKeyedEntity
{
    long? IsnRefAccessCard { get; set; }

    long? IsnDoc { get; set; }

    IDocRc DocRc { get; set; }

    string Due { get; set; }

    long? KindDoc { get; set; }

    long? Hold { get; set; }
}

[Display(Name = "RefAccessCard_name", ResourceType = typeof(Resources))]
internal class RefAccessCard : KeyedEntity, IRefAccessCard
{
    [Display(Name = "RefAccessCard_IsnRefAccessCard_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefAccessCard { get; set; }

    /// <summary>
    /// This is the column the DocRc navigation is bound to, so setting it and setting DocRc
    /// describe the same link and must agree.
    /// </summary>
    [Display(Name = "RefAccessCard_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    /// <summary>
    /// Assigning through IRefAccessCard accepts only a DocRc instance or null; the cast rejects any
    /// other IDocRc implementation with InvalidCastException.
    /// </summary>
    IDocRc IRefAccessCard.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "RefAccessCard_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "RefAccessCard_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "RefAccessCard_Hold_name", ResourceType = typeof(Resources))]
    public long? Hold { get; set; }
}

/*
 * Maps a link row between a referencing document (IsnRefDoc, KindDoc) and a linked one
 * (IsnLinkedDoc, KindLinkedDoc), with a link class, ordering and transparency values. Three
 * interface members, Owner, PareLink and LinkedOwner, are NotMapped. The database never fills
 * them, so they hold only what running code assigns.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefLink : IKeyedEntity
{
    long? IsnLinkedDoc { get; set; }

    long? Transparent { get; set; }

    long? IsnRefDoc { get; set; }

    long? KindLinkedDoc { get; set; }

    long? KindDoc { get; set; }

    long? IsnRefLink { get; set; }

    IKeyedEntity Owner { get; set; }

    long? SetTransparentPare { get; set; }

    long? Ordernum { get; set; }

    ILinkCl LinkCl { get; set; }

    long? IsnCllink { get; set; }

    string LinkedNum { get; set; }

    long? RegCount { get; set; }

    string UrlStr { get; set; }

    long? TransparentPare { get; set; }

    IRefLink PareLink { get; set; }

    IRefLinkOwner LinkedOwner { get; set; }
}

[Display(Name = "RefLink_name", ResourceType = typeof(Resources))]
internal class RefLink : KeyedEntity, IRefLink
{
    [Display(Name = "RefLink_IsnLinkedDoc_name", ResourceType = typeof(Resources))]
    public long? IsnLinkedDoc { get; set; }

    [Display(Name = "RefLink_Transparent_name", ResourceType = typeof(Resources))]
    public long? Transparent { get; set; }

    [Display(Name = "RefLink_IsnRefDoc_name", ResourceType = typeof(Resources))]
    public long? IsnRefDoc { get; set; }

    [Display(Name = "RefLink_KindLinkedDoc_name", ResourceType = typeof(Resources))]
    public long? KindLinkedDoc { get; set; }

    [Display(Name = "RefLink_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    /// <summary>
    /// IsnRefLink is the single primary key, held as a nullable long.
    /// </summary>
    [Display(Name = "RefLink_IsnRefLink_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefLink { get; set; }

    /// <summary>
    /// Not stored. It stays null after a query unless code sets it, and it takes no part in change
    /// tracking.
    /// </summary>
    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    /// <summary>
    /// SetTransparentPare and TransparentPare are both mapped columns and are stored independently.
    /// Nothing here keeps one in step with the other.
    /// </summary>
    [Display(Name = "RefLink_SetTransparentPare_name", ResourceType = typeof(Resources))]
    public long? SetTransparentPare { get; set; }

    [Display(Name = "RefLink_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// The ForeignKey attribute names IsnCllink, which is declared a few members below. Attribute
    /// lookup is by name, so the declaration order does not matter.
    /// </summary>
    [ForeignKey(nameof(IsnCllink))]
    public LinkCl LinkCl { get; set; }

    ILinkCl IRefLink.LinkCl { get => LinkCl; set => LinkCl = (LinkCl)value; }

    [Display(Name = "RefLink_IsnCllink_name", ResourceType = typeof(Resources))]
    public long? IsnCllink { get; set; }

    [Display(Name = "RefLink_LinkedNum_name", ResourceType = typeof(Resources))]
    public string LinkedNum { get; set; }

    [Display(Name = "RefLink_RegCount_name", ResourceType = typeof(Resources))]
    public long? RegCount { get; set; }

    [Display(Name = "RefLink_UrlStr_name", ResourceType = typeof(Resources))]
    public string UrlStr { get; set; }

    [Display(Name = "RefLink_TransparentPare_name", ResourceType = typeof(Resources))]
    public long? TransparentPare { get; set; }

    /// <summary>
    /// PareLink is an in-memory reference to another IRefLink. Unlike TransparentPare it is never
    /// persisted or loaded.
    /// </summary>
    [NotMapped]
    public IRefLink PareLink { get; set; }

    /// <summary>
    /// LinkedOwner is typed as IRefLinkOwner, whose key is the same (IsnLinkedDoc, KindLinkedDoc)
    /// pair held in this row. Since it is NotMapped, code must look it up and assign it.
    /// </summary>
    [NotMapped]
    public IRefLinkOwner LinkedOwner { get; set; }
}

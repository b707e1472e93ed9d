using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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
}

internal class RefLink : KeyedEntity, IRefLink
{
    public long? IsnLinkedDoc { get; set; }

    public long? Transparent { get; set; }

    public long? IsnRefDoc { get; set; }

    public long? KindLinkedDoc { get; set; }

    public long? KindDoc { get; set; }

    [Key]
    public long? IsnRefLink { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    public long? SetTransparentPare { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnCllink))]
    public LinkCl LinkCl { get; set; }

    ILinkCl IRefLink.LinkCl { get => LinkCl; set => LinkCl = (LinkCl)value; }

    public long? IsnCllink { get; set; }

    public string LinkedNum { get; set; }

    public long? RegCount { get; set; }

    public string UrlStr { get; set; }

    public long? TransparentPare { get; set; }
}

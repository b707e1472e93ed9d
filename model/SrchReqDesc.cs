/*
 * Maps a SrchReqDesc row keyed by IsnReqDesc that belongs to one SrchRequest through IsnRequest.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchReqDesc : IKeyedEntity
{
    long? IsnReqDesc { get; set; }

    long? IsnRequest { get; set; }

    ISrchRequest SrchRequest { get; set; }
}

[Display(Name = "SrchReqDesc_name", ResourceType = typeof(Resources))]
internal class SrchReqDesc : KeyedEntity, ISrchReqDesc
{
    [Display(Name = "SrchReqDesc_IsnReqDesc_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnReqDesc { get; set; }

    [Display(Name = "SrchReqDesc_IsnRequest_name", ResourceType = typeof(Resources))]
    public long? IsnRequest { get; set; }

    /// <summary>
    /// IsnRequest carries the key of the SrchRequest, and EF Core keeps this navigation and that
    /// number in step when it tracks both.
    /// </summary>
    [ForeignKey(nameof(IsnRequest))]
    public SrchRequest SrchRequest { get; set; }

    /// <summary>
    /// A null value passes through, but an ISrchRequest that is not of type SrchRequest throws
    /// InvalidCastException.
    /// </summary>
    ISrchRequest ISrchReqDesc.SrchRequest { get => SrchRequest; set => SrchRequest = (SrchRequest)value; }
}

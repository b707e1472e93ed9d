/*
 * Entity keyed by IsnTolk that holds a named item with ContentId, Kind, FileKind and InStorage
 * descriptors, plus its bytes in Content. It has no navigations, so each row stands alone.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ITolk : IKeyedEntity
{
    long? IsnTolk { get; set; }

    string ContentId { get; set; }

    string Kind { get; set; }

    string Name { get; set; }

    long? FileKind { get; set; }

    long? InStorage { get; set; }

    byte[] Content { get; set; }
}

[Display(Name = "Tolk_name", ResourceType = typeof(Resources))]
internal class Tolk : KeyedEntity, ITolk
{
    [Display(Name = "Tolk_IsnTolk_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnTolk { get; set; }

    [Display(Name = "Tolk_ContentId_name", ResourceType = typeof(Resources))]
    public string ContentId { get; set; }

    [Display(Name = "Tolk_Kind_name", ResourceType = typeof(Resources))]
    public string Kind { get; set; }

    [Display(Name = "Tolk_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = "Tolk_FileKind_name", ResourceType = typeof(Resources))]
    public long? FileKind { get; set; }

    [Display(Name = "Tolk_InStorage_name", ResourceType = typeof(Resources))]
    public long? InStorage { get; set; }

    /// <summary>
    /// Content is a plain byte array mapped with the entity, so loading a whole Tolk row brings the
    /// full payload with it unless a query projects other columns.
    /// </summary>
    [Display(Name = "Tolk_Content_name", ResourceType = typeof(Resources))]
    public byte[] Content { get; set; }
}

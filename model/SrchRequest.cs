/*
 * Maps a SrchRequest row keyed by IsnRequest, with SrchKindName, Personal and UtilityKind columns
 * and the UserRequest rows that point back to it. SrchReqDesc reaches this entity through its own
 * IsnRequest foreign key.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchRequest : IKeyedEntity
{
    long? IsnRequest { get; set; }

    string SrchKindName { get; set; }

    long? Personal { get; set; }

    long? UtilityKind { get; set; }

    ICollection<IUserRequest> UserRequests { get; set; }
}

[Display(Name = "SrchRequest_name", ResourceType = typeof(Resources))]
internal class SrchRequest : KeyedEntity, ISrchRequest
{
    [Display(Name = "SrchRequest_IsnRequest_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRequest { get; set; }

    [Display(Name = "SrchRequest_SrchKindName_name", ResourceType = typeof(Resources))]
    public string SrchKindName { get; set; }

    [Display(Name = "SrchRequest_Personal_name", ResourceType = typeof(Resources))]
    public long? Personal { get; set; }

    [Display(Name = "SrchRequest_UtilityKind_name", ResourceType = typeof(Resources))]
    public long? UtilityKind { get; set; }

    /// <summary>
    /// The string names the navigation on UserRequest that points to this class, so a rename there
    /// must be mirrored here.
    /// </summary>
    [InverseProperty("SrchRequest")]
    public List<UserRequest> UserRequests { get; set; } = new();

    /// <summary>
    /// A new adapter wraps the list on each get. The setter copies the list, and a null value
    /// leaves UserRequests null.
    /// </summary>
    ICollection<IUserRequest> ISrchRequest.UserRequests { get => new CollectionAdapter<UserRequest, IUserRequest>(UserRequests); set => UserRequests = value?.Cast<UserRequest>().ToList(); }
}

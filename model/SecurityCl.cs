/*
 * Maps a SecurityCl row to an EF Core entity, with the public interface ISecurityCl as the
 * contract and the internal class as the mapped type. Each Display attribute names a key in
 * Resources, so labels come from that resource file and a renamed key needs a matching entry
 * there. Securlevel is the primary key, and SevAssociation is carried in memory only.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// The interface is public while the class is internal, so code outside this assembly reaches these
/// entities only through this interface.
/// </summary>
public interface ISecurityCl : IKeyedEntity
{
    long? Securlevel { get; set; }

    long? Weight { get; set; }

    string SecIndex { get; set; }

    long? Deleted { get; set; }

    long? Confidentional { get; set; }

    ISevAssociation SevAssociation { get; set; }

    string GrifName { get; set; }

    long? EdsFlag { get; set; }

    long? EncryptFlag { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "SecurityCl_name", ResourceType = typeof(Resources))]
internal class SecurityCl : KeyedEntity, ISecurityCl
{
    [Display(Name = "SecurityCl_Securlevel_name", ResourceType = typeof(Resources))]
    [Key]
    public long? Securlevel { get; set; }

    [Display(Name = "SecurityCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "SecurityCl_SecIndex_name", ResourceType = typeof(Resources))]
    public string SecIndex { get; set; }

    [Display(Name = "SecurityCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "SecurityCl_Confidentional_name", ResourceType = typeof(Resources))]
    public long? Confidentional { get; set; }

    /// <summary>
    /// NotMapped means EF Core neither stores nor loads this, so it holds only what code assigns.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "SecurityCl_GrifName_name", ResourceType = typeof(Resources))]
    public string GrifName { get; set; }

    [Display(Name = "SecurityCl_EdsFlag_name", ResourceType = typeof(Resources))]
    public long? EdsFlag { get; set; }

    [Display(Name = "SecurityCl_EncryptFlag_name", ResourceType = typeof(Resources))]
    public long? EncryptFlag { get; set; }

    [Display(Name = "SecurityCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}

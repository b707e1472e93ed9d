/*
 * Maps a LinkCl row keyed by IsnLclassif, with Weight, LinkDir, LinkType, LinkIndex, MedoId,
 * Nlink, ClassifName and other nullable columns. Each row points to another LinkCl through
 * IsnPareLink and the PareLinkCl navigation, so the table refers to itself. Callers work with
 * ILinkCl, and the explicit interface property casts back to the class.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILinkCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    long? LinkDir { get; set; }

    string LinkType { get; set; }

    long? Deleted { get; set; }

    long? Transparent { get; set; }

    long IsnPareLink { get; set; }

    string LinkIndex { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Protected { get; set; }

    string MedoId { get; set; }

    ILinkCl PareLinkCl { get; set; }

    long? Nlink { get; set; }

    string ClassifName { get; set; }
}

[Display(Name = "LinkCl_name", ResourceType = typeof(Resources))]
internal class LinkCl : KeyedEntity, ILinkCl
{
    [Display(Name = "LinkCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "LinkCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "LinkCl_LinkDir_name", ResourceType = typeof(Resources))]
    public long? LinkDir { get; set; }

    [Display(Name = "LinkCl_LinkType_name", ResourceType = typeof(Resources))]
    public string LinkType { get; set; }

    [Display(Name = "LinkCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "LinkCl_Transparent_name", ResourceType = typeof(Resources))]
    public long? Transparent { get; set; }

    /// <summary>
    /// IsnPareLink is a non-nullable long, so EF Core treats the PareLinkCl relationship as
    /// required, and a new LinkCl starts with IsnPareLink set to 0 rather than null.
    /// </summary>
    [Display(Name = "LinkCl_IsnPareLink_name", ResourceType = typeof(Resources))]
    public long IsnPareLink { get; set; }

    [Display(Name = "LinkCl_LinkIndex_name", ResourceType = typeof(Resources))]
    public string LinkIndex { get; set; }

    /// <summary>
    /// NotMapped, so this value never reaches the database and is absent on every loaded row.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "LinkCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    [Display(Name = "LinkCl_MedoId_name", ResourceType = typeof(Resources))]
    public string MedoId { get; set; }

    /// <summary>
    /// Self-reference: EF Core joins IsnPareLink to the IsnLclassif key of another LinkCl, which is
    /// this same row when the two values are equal.
    /// </summary>
    [ForeignKey(nameof(IsnPareLink))]
    public LinkCl PareLinkCl { get; set; }

    /// <summary>
    /// The setter casts to LinkCl; any other ILinkCl implementation throws InvalidCastException.
    /// </summary>
    ILinkCl ILinkCl.PareLinkCl { get => PareLinkCl; set => PareLinkCl = (LinkCl)value; }

    [Display(Name = "LinkCl_Nlink_name", ResourceType = typeof(Resources))]
    public long? Nlink { get; set; }

    [Display(Name = "LinkCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }
}

/*
 * Defines a template record keyed by IsnTemplate. Its content is held as a Handle from the
 * platform's blob storage types, alongside naming, category and ownership strings. The class has
 * no navigations or foreign keys, so values such as DepartmentDue and DueOwner are plain strings
 * the caller must resolve itself. SevAssociation is excluded from the database model.
 */
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocTemplates : IKeyedEntity
{
    long? IsnTemplate { get; set; }

    Handle Filecontents { get; set; }

    long? Weight { get; set; }

    string NameTemplate { get; set; }

    string DepartmentDue { get; set; }

    long? KindTemplate { get; set; }

    string Category { get; set; }

    string Name { get; set; }

    string SaveAs { get; set; }

    string Categories { get; set; }

    string DueOwner { get; set; }

    ISevAssociation SevAssociation { get; set; }

    string Description { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "DocTemplates_name", ResourceType = typeof(Resources))]
internal class DocTemplates : KeyedEntity, IDocTemplates
{
    /// <summary>
    /// Primary key, declared nullable like the other keys in this model.
    /// </summary>
    [Display(Name = "DocTemplates_IsnTemplate_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnTemplate { get; set; }

    /// <summary>
    /// Holds a Handle rather than the file content itself. The attribute here sets only the display
    /// name.
    /// </summary>
    [Display(Name = "DocTemplates_Filecontents_name", ResourceType = typeof(Resources))]
    public Handle Filecontents { get; set; }

    [Display(Name = "DocTemplates_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "DocTemplates_NameTemplate_name", ResourceType = typeof(Resources))]
    public string NameTemplate { get; set; }

    [Display(Name = "DocTemplates_DepartmentDue_name", ResourceType = typeof(Resources))]
    public string DepartmentDue { get; set; }

    [Display(Name = "DocTemplates_KindTemplate_name", ResourceType = typeof(Resources))]
    public long? KindTemplate { get; set; }

    /// <summary>
    /// Category and Categories are separate string properties. Nothing in this class derives one
    /// from the other or keeps them consistent.
    /// </summary>
    [Display(Name = "DocTemplates_Category_name", ResourceType = typeof(Resources))]
    public string Category { get; set; }

    [Display(Name = "DocTemplates_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = "DocTemplates_SaveAs_name", ResourceType = typeof(Resources))]
    public string SaveAs { get; set; }

    [Display(Name = "DocTemplates_Categories_name", ResourceType = typeof(Resources))]
    public string Categories { get; set; }

    /// <summary>
    /// DepartmentDue and DueOwner are stored as strings with no ForeignKey attribute, so EF does
    /// not link them to any other entity.
    /// </summary>
    [Display(Name = "DocTemplates_DueOwner_name", ResourceType = typeof(Resources))]
    public string DueOwner { get; set; }

    /// <summary>
    /// Not persisted by EF: the value lives only in memory and is null after a load.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "DocTemplates_Description_name", ResourceType = typeof(Resources))]
    public string Description { get; set; }

    /// <summary>
    /// Deleted and Protected are nullable longs. The class gives no meaning to null, zero or other
    /// values, so callers must handle each case explicitly.
    /// </summary>
    [Display(Name = "DocTemplates_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "DocTemplates_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}

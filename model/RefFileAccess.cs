/*
 * Maps one access row for a RefFile, exposed through the public IRefFileAccess interface while the
 * concrete class stays internal. Each row carries a DueDep string and a nullable link to its
 * RefFile.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileAccess : IKeyedEntity
{
    long? IsnRefFile { get; set; }

    string DueDep { get; set; }

    IRefFile RefFile { get; set; }

    long IsnFileaccess { get; set; }
}

[Display(Name = "RefFileAccess_name", ResourceType = typeof(Resources))]
internal class RefFileAccess : KeyedEntity, IRefFileAccess
{
    [Display(Name = "RefFileAccess_IsnRefFile_name", ResourceType = typeof(Resources))]
    public long? IsnRefFile { get; set; }

    [Display(Name = "RefFileAccess_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    /// <summary>
    /// IsnRefFile is nullable, so the link is optional. Deleting the referenced RefFile cascades to
    /// this row rather than clearing the column.
    /// </summary>
    [ForeignKey(nameof(IsnRefFile))]
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public RefFile RefFile { get; set; }

    IRefFile IRefFileAccess.RefFile { get => RefFile; set => RefFile = (RefFile)value; }

    /// <summary>
    /// IsnFileaccess alone is the primary key. IsnRefFile serves only as the foreign key, so
    /// several rows may point at one RefFile.
    /// </summary>
    [Display(Name = "RefFileAccess_IsnFileaccess_name", ResourceType = typeof(Resources))]
    [Key]
    public long IsnFileaccess { get; set; }
}

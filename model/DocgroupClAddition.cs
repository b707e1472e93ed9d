/*
 * Defines an extra value row attached to one DocgroupCl node. It holds a DefValue string and the
 * owning node's key in IsnNode, and DocgroupCl.DocgroupClAdditions lists it from the node's side.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocgroupClAddition : IKeyedEntity
{
    long? IsnDocgroupClAddition { get; set; }

    long? IsnNode { get; set; }

    string DefValue { get; set; }

    IDocgroupCl DocgroupCl { get; set; }
}

[Display(Name = "DocgroupClAddition_name", ResourceType = typeof(Resources))]
internal class DocgroupClAddition : KeyedEntity, IDocgroupClAddition
{
    /// <summary>
    /// This row's own primary key, separate from the IsnNode reference below.
    /// </summary>
    [Display(Name = "DocgroupClAddition_IsnDocgroupClAddition_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDocgroupClAddition { get; set; }

    /// <summary>
    /// Shares its name with DocgroupCl.IsnNode, but here it is a reference to the owning node, not
    /// this row's key, because the navigation below uses it as the foreign key.
    /// </summary>
    [Display(Name = "DocgroupClAddition_IsnNode_name", ResourceType = typeof(Resources))]
    public long? IsnNode { get; set; }

    [Display(Name = "DocgroupClAddition_DefValue_name", ResourceType = typeof(Resources))]
    public string DefValue { get; set; }

    [ForeignKey(nameof(IsnNode))]
    public DocgroupCl DocgroupCl { get; set; }

    /// <summary>
    /// The setter casts, so only a DocgroupCl or null may be assigned through IDocgroupClAddition.
    /// </summary>
    IDocgroupCl IDocgroupClAddition.DocgroupCl { get => DocgroupCl; set => DocgroupCl = (DocgroupCl)value; }
}

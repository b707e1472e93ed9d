/*
 * Maps a history row of Sstu decision data, keyed jointly by IsnDoc, IsnRefRubric and
 * BrirariaSstuOrganiz. The remaining Sstu fields, Transfer, DepartmentId, UpdDate and UpdWho are
 * stored as plain columns. No navigation links this entity to others here, so every relation rests
 * on the stored numbers and strings alone.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// Exposes every column, including the three key parts, to code outside the assembly.
/// </summary>
public interface ISstuDecisionHistory : IKeyedEntity
{
    long? IsnDoc { get; set; }

    long? IsnRefRubric { get; set; }

    string BrirariaSstuOrganiz { get; set; }

    string BrirariaSstuStatus { get; set; }

    long? BrirariaSstuItem { get; set; }

    long? BrirariaSstuNeedReport { get; set; }

    long? BrirariaSstuActions { get; set; }

    string BrirariaSstuBatch { get; set; }

    string BrirariaSstuLink { get; set; }

    DateTime? BrirariaSstuNoReply { get; set; }

    string BrirariaSstuSendReport { get; set; }

    string Transfer { get; set; }

    long? DepartmentId { get; set; }

    DateTime? UpdDate { get; set; }

    long? UpdWho { get; set; }
}

[Display(Name = "SstuDecisionHistory_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnDoc), nameof(IsnRefRubric), nameof(BrirariaSstuOrganiz))]
internal class SstuDecisionHistory : KeyedEntity, ISstuDecisionHistory
{
    [Display(Name = "SstuDecisionHistory_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    [Display(Name = "SstuDecisionHistory_IsnRefRubric_name", ResourceType = typeof(Resources))]
    public long? IsnRefRubric { get; set; }

    [Display(Name = "SstuDecisionHistory_BrirariaSstuOrganiz_name", ResourceType = typeof(Resources))]
    public string BrirariaSstuOrganiz { get; set; }

    [Display(Name = "SstuDecisionHistory_BrirariaSstuStatus_name", ResourceType = typeof(Resources))]
    public string BrirariaSstuStatus { get; set; }

    [Display(Name = "SstuDecisionHistory_BrirariaSstuItem_name", ResourceType = typeof(Resources))]
    public long? BrirariaSstuItem { get; set; }

    [Display(Name = "SstuDecisionHistory_BrirariaSstuNeedReport_name", ResourceType = typeof(Resources))]
    public long? BrirariaSstuNeedReport { get; set; }

    [Display(Name = "SstuDecisionHistory_BrirariaSstuActions_name", ResourceType = typeof(Resources))]
    public long? BrirariaSstuActions { get; set; }

    [Display(Name = "SstuDecisionHistory_BrirariaSstuBatch_name", ResourceType = typeof(Resources))]
    public string BrirariaSstuBatch { get; set; }

    [Display(Name = "SstuDecisionHistory_BrirariaSstuLink_name", ResourceType = typeof(Resources))]
    public string BrirariaSstuLink { get; set; }

    /// <summary>
    /// This is a nullable DateTime, and this class sets no DateTimeKind or conversion, so the kind
    /// stored or read is left to EF Core and the provider.
    /// </summary>
    [Display(Name = "SstuDecisionHistory_BrirariaSstuNoReply_name", ResourceType = typeof(Resources))]
    public DateTime? BrirariaSstuNoReply { get; set; }

    [Display(Name = "SstuDecisionHistory_BrirariaSstuSendReport_name", ResourceType = typeof(Resources))]
    public string BrirariaSstuSendReport { get; set; }

    [Display(Name = "SstuDecisionHistory_Transfer_name", ResourceType = typeof(Resources))]
    public string Transfer { get; set; }

    [Display(Name = "SstuDecisionHistory_DepartmentId_name", ResourceType = typeof(Resources))]
    public long? DepartmentId { get; set; }

    /// <summary>
    /// UpdDate and UpdWho are ordinary columns, and nothing in this class fills them on save.
    /// </summary>
    [Display(Name = "SstuDecisionHistory_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "SstuDecisionHistory_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }
}

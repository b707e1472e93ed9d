/*
 * Row model keyed by a string Code. NtfySubscription uses this Code as the target of its
 * OperationCode foreign key.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyOperation : IKeyedEntity
{
    string Code { get; set; }

    NtfyOperationKind? Kind { get; set; }
}

[Display(Name = "NtfyOperation_name", ResourceType = typeof(Resources))]
internal class NtfyOperation : KeyedEntity, INtfyOperation
{
    [Display(Name = "NtfyOperation_Code_name", ResourceType = typeof(Resources))]
    [Key]
    public string Code { get; set; }

    /// <summary>
    /// Kind is a nullable NtfyOperationKind enum, so an operation row may exist without a kind.
    /// </summary>
    [Display(Name = "NtfyOperation_Kind_name", ResourceType = typeof(Resources))]
    public NtfyOperationKind? Kind { get; set; }
}

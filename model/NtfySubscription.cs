/*
 * Row model keyed by IsnSubscription that links to two lookup rows. OperationCode names an
 * NtfyOperation by its string Code, and IsnPeriodicity names an NtfyPeriodicity by its key. EF
 * Core fills the concrete navigation properties from those columns. The interface re-exposes them
 * as INtfyOperation and INtfyPeriodicity through explicit implementations that cast back to the
 * concrete types on set.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfySubscription : IKeyedEntity
{
    long? IsnSubscription { get; set; }

    string OperationCode { get; set; }

    long? IsEnabled { get; set; }

    long? IsnPeriodicity { get; set; }

    string UserRole { get; set; }

    long? ResolutionControlState { get; set; }

    long? DaysAfterPlan { get; set; }

    INtfyOperation NtfyOperation { get; set; }

    INtfyPeriodicity NtfyPeriodicity { get; set; }
}

[Display(Name = "NtfySubscription_name", ResourceType = typeof(Resources))]
internal class NtfySubscription : KeyedEntity, INtfySubscription
{
    [Display(Name = "NtfySubscription_IsnSubscription_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSubscription { get; set; }

    [Display(Name = "NtfySubscription_OperationCode_name", ResourceType = typeof(Resources))]
    public string OperationCode { get; set; }

    [Display(Name = "NtfySubscription_IsEnabled_name", ResourceType = typeof(Resources))]
    public long? IsEnabled { get; set; }

    [Display(Name = "NtfySubscription_IsnPeriodicity_name", ResourceType = typeof(Resources))]
    public long? IsnPeriodicity { get; set; }

    [Display(Name = "NtfySubscription_UserRole_name", ResourceType = typeof(Resources))]
    public string UserRole { get; set; }

    [Display(Name = "NtfySubscription_ResolutionControlState_name", ResourceType = typeof(Resources))]
    public long? ResolutionControlState { get; set; }

    [Display(Name = "NtfySubscription_DaysAfterPlan_name", ResourceType = typeof(Resources))]
    public long? DaysAfterPlan { get; set; }

    /// <summary>
    /// The join matches the string OperationCode against NtfyOperation.Code. A null OperationCode
    /// means no linked operation.
    /// </summary>
    [ForeignKey(nameof(OperationCode))]
    public NtfyOperation NtfyOperation { get; set; }

    /// <summary>
    /// Assigning through the interface requires a concrete NtfyOperation: any other implementation
    /// throws InvalidCastException, while null clears the link.
    /// </summary>
    INtfyOperation INtfySubscription.NtfyOperation { get => NtfyOperation; set => NtfyOperation = (NtfyOperation)value; }

    /// <summary>
    /// Both foreign keys are nullable, so either navigation may be absent on a loaded row. The
    /// periodicity setter below casts the same way as the operation setter.
    /// </summary>
    [ForeignKey(nameof(IsnPeriodicity))]
    public NtfyPeriodicity NtfyPeriodicity { get; set; }

    INtfyPeriodicity INtfySubscription.NtfyPeriodicity { get => NtfyPeriodicity; set => NtfyPeriodicity = (NtfyPeriodicity)value; }
}

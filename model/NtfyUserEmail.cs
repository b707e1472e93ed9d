/*
 * Row model keyed by IsnNtfyUserEmail that holds an Email, Weight, DueDep and IsnOrganiz. Its
 * UserCl navigation is loaded through the IsnUser column.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyUserEmail : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnNtfyUserEmail { get; set; }

    long? Weight { get; set; }

    string Email { get; set; }

    IUserCl UserCl { get; set; }

    string DueDep { get; set; }

    long? IsnOrganiz { get; set; }
}

[Display(Name = "NtfyUserEmail_name", ResourceType = typeof(Resources))]
internal class NtfyUserEmail : KeyedEntity, INtfyUserEmail
{
    /// <summary>
    /// IsnUser is not the key, so one IsnUser can appear on several rows, each with its own Email.
    /// </summary>
    [Display(Name = "NtfyUserEmail_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [Display(Name = "NtfyUserEmail_IsnNtfyUserEmail_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNtfyUserEmail { get; set; }

    [Display(Name = "NtfyUserEmail_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "NtfyUserEmail_Email_name", ResourceType = typeof(Resources))]
    public string Email { get; set; }

    /// <summary>
    /// EF Core joins to UserCl on IsnUser. The interface setter below casts to UserCl, so only that
    /// concrete type or null may be assigned without an InvalidCastException.
    /// </summary>
    [ForeignKey(nameof(IsnUser))]
    public UserCl UserCl { get; set; }

    IUserCl INtfyUserEmail.UserCl { get => UserCl; set => UserCl = (UserCl)value; }

    [Display(Name = "NtfyUserEmail_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    [Display(Name = "NtfyUserEmail_IsnOrganiz_name", ResourceType = typeof(Resources))]
    public long? IsnOrganiz { get; set; }
}

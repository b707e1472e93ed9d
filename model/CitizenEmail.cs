/*
 * Defines one e-mail entry of a citizen: IsnCitizenEmail is its key, IsnCitizen is the foreign key
 * to the owning Citizen, and Ordernum, Email and Note are plain columns.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenEmail : IKeyedEntity
{
    long? IsnCitizenEmail { get; set; }

    long? IsnCitizen { get; set; }

    long? Ordernum { get; set; }

    ICitizen Citizen { get; set; }

    string Email { get; set; }

    string Note { get; set; }
}

[Display(Name = "CitizenEmail_name", ResourceType = typeof(Resources))]
internal class CitizenEmail : KeyedEntity, ICitizenEmail
{
    [Display(Name = "CitizenEmail_IsnCitizenEmail_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCitizenEmail { get; set; }

    [Display(Name = "CitizenEmail_IsnCitizen_name", ResourceType = typeof(Resources))]
    public long? IsnCitizen { get; set; }

    [Display(Name = "CitizenEmail_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// Paired with Citizen.CitizenEmails through InverseProperty, so adding this row to a citizen's
    /// list or setting this navigation lets EF Core fill IsnCitizen from the citizen's key.
    /// </summary>
    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    /// <summary>
    /// The interface setter accepts only the Citizen class or null; any other ICitizen
    /// implementation throws InvalidCastException.
    /// </summary>
    ICitizen ICitizenEmail.Citizen { get => Citizen; set => Citizen = (Citizen)value; }

    [Display(Name = "CitizenEmail_Email_name", ResourceType = typeof(Resources))]
    public string Email { get; set; }

    [Display(Name = "CitizenEmail_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }
}

using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyUserEmail : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnNtfyUserEmail { get; set; }

    long? Weight { get; set; }

    string Email { get; set; }

    IUserCl UserCl { get; set; }
}

internal class NtfyUserEmail : KeyedEntity, INtfyUserEmail
{
    public long? IsnUser { get; set; }

    [Key]
    public long? IsnNtfyUserEmail { get; set; }

    public long? Weight { get; set; }

    public string Email { get; set; }

    [ForeignKey(nameof(IsnUser))]
    public UserCl UserCl { get; set; }

    IUserCl INtfyUserEmail.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}

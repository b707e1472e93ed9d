using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttextList : IKeyedEntity
{
    long? IsnSttextList { get; set; }

    long? IsnUser { get; set; }

    long? Weight { get; set; }

    IUserCl UserCl { get; set; }

    ICollection<ISttext> Sttexts { get; set; }
}

internal class SttextList : KeyedEntity, ISttextList
{
    [Key]
    public long? IsnSttextList { get; set; }

    public long? IsnUser { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnUser))]
    public UserCl UserCl { get; set; }

    IUserCl ISttextList.UserCl { get => UserCl; set => UserCl = (UserCl)value; }

    [InverseProperty("SttextList")]
    public List<Sttext> Sttexts { get; set; } = new();

    ICollection<ISttext> ISttextList.Sttexts { get => new CollectionAdapter<Sttext, ISttext>(Sttexts); set => Sttexts = value?.Cast<Sttext>().ToList(); }
}

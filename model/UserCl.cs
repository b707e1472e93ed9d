using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string DeloRights { get; set; }

    string TechRights { get; set; }

    string StreamScanRights { get; set; }

    string AvSystems { get; set; }

    string Due { get; set; }

    long? Deleted { get; set; }

    string SurnamePatron { get; set; }

    long? IsSecurAdm { get; set; }

    string DueDep { get; set; }

    ICollection<ISttextList> SttextLists { get; set; }

    ICollection<INtfyUserEmail> NtfyUserEmails { get; set; }

    ICollection<IUserOrganiz> UserOrganizs { get; set; }

    ICollection<IUserDep> UserDeps { get; set; }

    string ClassifName { get; set; }

    string TechDueDep { get; set; }
}

internal class UserCl : KeyedEntity, IUserCl
{
    [Key]
    public long? IsnLclassif { get; set; }

    public string DeloRights { get; set; }

    public string TechRights { get; set; }

    public string StreamScanRights { get; set; }

    public string AvSystems { get; set; }

    public string Due { get; set; }

    public long? Deleted { get; set; }

    public string SurnamePatron { get; set; }

    public long? IsSecurAdm { get; set; }

    public string DueDep { get; set; }

    [InverseProperty("UserCl")]
    public List<SttextList> SttextLists { get; set; } = new();

    ICollection<ISttextList> IUserCl.SttextLists { get => new CollectionAdapter<SttextList, ISttextList>(SttextLists); set => SttextLists = value?.Cast<SttextList>().ToList(); }

    [InverseProperty("UserCl")]
    public List<NtfyUserEmail> NtfyUserEmails { get; set; } = new();

    ICollection<INtfyUserEmail> IUserCl.NtfyUserEmails { get => new CollectionAdapter<NtfyUserEmail, INtfyUserEmail>(NtfyUserEmails); set => NtfyUserEmails = value?.Cast<NtfyUserEmail>().ToList(); }

    [InverseProperty("UserCl")]
    public List<UserOrganiz> UserOrganizs { get; set; } = new();

    ICollection<IUserOrganiz> IUserCl.UserOrganizs { get => new CollectionAdapter<UserOrganiz, IUserOrganiz>(UserOrganizs); set => UserOrganizs = value?.Cast<UserOrganiz>().ToList(); }

    [InverseProperty("UserCl")]
    public List<UserDep> UserDeps { get; set; } = new();

    ICollection<IUserDep> IUserCl.UserDeps { get => new CollectionAdapter<UserDep, IUserDep>(UserDeps); set => UserDeps = value?.Cast<UserDep>().ToList(); }

    public string ClassifName { get; set; }

    public string TechDueDep { get; set; }
}

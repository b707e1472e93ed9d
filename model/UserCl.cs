using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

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

[Display(Name = "UserCl_name", ResourceType = typeof(Resources))]
internal class UserCl : KeyedEntity, IUserCl
{
    [Display(Name = "UserCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserCl_DeloRights_name", ResourceType = typeof(Resources))]
    public string DeloRights { get; set; }

    [Display(Name = "UserCl_TechRights_name", ResourceType = typeof(Resources))]
    public string TechRights { get; set; }

    [Display(Name = "UserCl_StreamScanRights_name", ResourceType = typeof(Resources))]
    public string StreamScanRights { get; set; }

    [Display(Name = "UserCl_AvSystems_name", ResourceType = typeof(Resources))]
    public string AvSystems { get; set; }

    [Display(Name = "UserCl_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "UserCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "UserCl_SurnamePatron_name", ResourceType = typeof(Resources))]
    public string SurnamePatron { get; set; }

    [Display(Name = "UserCl_IsSecurAdm_name", ResourceType = typeof(Resources))]
    public long? IsSecurAdm { get; set; }

    [Display(Name = "UserCl_DueDep_name", ResourceType = typeof(Resources))]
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

    [Display(Name = "UserCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "UserCl_TechDueDep_name", ResourceType = typeof(Resources))]
    public string TechDueDep { get; set; }
}

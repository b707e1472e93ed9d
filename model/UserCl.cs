/*
 * Central user entity keyed by IsnLclassif. It carries rights strings, name fields, password
 * state, a login attempt counter and a security level, and it owns the collections of related rows
 * that other entities point at through their UserCl navigations. Each collection is a concrete
 * List paired with an explicit IUserCl member: reads wrap the list in a new CollectionAdapter,
 * writes replace it with a copied List, and EF Core works on the concrete lists. The
 * InverseProperty attributes tie each list to the UserCl navigation on the child type.
 */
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

    UserType Usertype { get; set; }

    string OracleId { get; set; }

    string Note { get; set; }

    string Note2 { get; set; }

    long? Weight { get; set; }

    string ArchiveRigths { get; set; }

    string AdmSystems { get; set; }

    long Admin { get; set; }

    long Protected { get; set; }

    string Password { get; set; }

    PasswordType IsPassword { get; set; }

    DateTime? PasswordDate { get; set; }

    long LoginAttempts { get; set; }

    long? Securlevel { get; set; }

    ICollection<IUserCard> UserCards { get; set; }

    ICollection<IUserTech> UserTeches { get; set; }

    ICollection<IUserParms> UserParms { get; set; }
}

[Display(Name = "UserCl_name", ResourceType = typeof(Resources))]
internal class UserCl : KeyedEntity, IUserCl
{
    /// <summary>
    /// [Key] makes IsnLclassif the primary key, so UserCard, UserCabinet, UserDep and the other
    /// rows that refer to a user by IsnLclassif or IsnUser hold this value.
    /// </summary>
    [Display(Name = "UserCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    /// <summary>
    /// MaxLength(52) caps DeloRights both for DataAnnotations validation and for the column size EF
    /// Core maps, so a 53-character value fails validation.
    /// </summary>
    [Display(Name = "UserCl_DeloRights_name", ResourceType = typeof(Resources))]
    [MaxLength(52)]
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

    /// <summary>
    /// Pairs this list with SttextList.UserCl, whose foreign key is SttextList.IsnUser.
    /// </summary>
    [InverseProperty("UserCl")]
    public List<SttextList> SttextLists { get; set; } = new();

    /// <summary>
    /// Writing null through this member sets SttextLists to null; otherwise the class initializer
    /// guarantees a non-null empty list.
    /// </summary>
    ICollection<ISttextList> IUserCl.SttextLists { get => new CollectionAdapter<SttextList, ISttextList>(SttextLists); set => SttextLists = value?.Cast<SttextList>().ToList(); }

    [InverseProperty("UserCl")]
    public List<NtfyUserEmail> NtfyUserEmails { get; set; } = new();

    ICollection<INtfyUserEmail> IUserCl.NtfyUserEmails { get => new CollectionAdapter<NtfyUserEmail, INtfyUserEmail>(NtfyUserEmails); set => NtfyUserEmails = value?.Cast<NtfyUserEmail>().ToList(); }

    [InverseProperty("UserCl")]
    public List<UserOrganiz> UserOrganizs { get; set; } = new();

    ICollection<IUserOrganiz> IUserCl.UserOrganizs { get => new CollectionAdapter<UserOrganiz, IUserOrganiz>(UserOrganizs); set => UserOrganizs = value?.Cast<UserOrganiz>().ToList(); }

    /// <summary>
    /// UserDep rows join on IsnLclassif, and a user may hold many of them, one per (FuncNum, Due)
    /// pair.
    /// </summary>
    [InverseProperty("UserCl")]
    public List<UserDep> UserDeps { get; set; } = new();

    ICollection<IUserDep> IUserCl.UserDeps { get => new CollectionAdapter<UserDep, IUserDep>(UserDeps); set => UserDeps = value?.Cast<UserDep>().ToList(); }

    [Display(Name = "UserCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "UserCl_TechDueDep_name", ResourceType = typeof(Resources))]
    public string TechDueDep { get; set; }

    /// <summary>
    /// Usertype and IsPassword are non-nullable enums, so a new instance starts at each enum's zero
    /// value until it is set.
    /// </summary>
    [Display(Name = "UserCl_Usertype_name", ResourceType = typeof(Resources))]
    public UserType Usertype { get; set; }

    [Display(Name = "UserCl_OracleId_name", ResourceType = typeof(Resources))]
    public string OracleId { get; set; }

    [Display(Name = "UserCl_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "UserCl_Note2_name", ResourceType = typeof(Resources))]
    public string Note2 { get; set; }

    [Display(Name = "UserCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "UserCl_ArchiveRigths_name", ResourceType = typeof(Resources))]
    public string ArchiveRigths { get; set; }

    [Display(Name = "UserCl_AdmSystems_name", ResourceType = typeof(Resources))]
    public string AdmSystems { get; set; }

    /// <summary>
    /// Admin, Protected and LoginAttempts are non-nullable longs that start at 0; unlike most
    /// columns here, they cannot hold null.
    /// </summary>
    [Display(Name = "UserCl_Admin_name", ResourceType = typeof(Resources))]
    public long Admin { get; set; }

    [Display(Name = "UserCl_Protected_name", ResourceType = typeof(Resources))]
    public long Protected { get; set; }

    /// <summary>
    /// Password is a plain string stored as given, since nothing in this class transforms it, and
    /// IsPassword and PasswordDate are kept as separate fields.
    /// </summary>
    [Display(Name = "UserCl_Password_name", ResourceType = typeof(Resources))]
    public string Password { get; set; }

    [Display(Name = "UserCl_IsPassword_name", ResourceType = typeof(Resources))]
    public PasswordType IsPassword { get; set; }

    [Display(Name = "UserCl_PasswordDate_name", ResourceType = typeof(Resources))]
    public DateTime? PasswordDate { get; set; }

    [Display(Name = "UserCl_LoginAttempts_name", ResourceType = typeof(Resources))]
    public long LoginAttempts { get; set; }

    [Display(Name = "UserCl_Securlevel_name", ResourceType = typeof(Resources))]
    public long? Securlevel { get; set; }

    /// <summary>
    /// The UserCard, UserTech and UserParms lists follow the same pattern: InverseProperty names
    /// the UserCl navigation on each child, and the explicit IUserCl members adapt the list on read
    /// and copy it on write.
    /// </summary>
    [InverseProperty("UserCl")]
    public List<UserCard> UserCards { get; set; } = new();

    /// <summary>
    /// Items written through IUserCl must be UserCard instances; Cast throws InvalidCastException
    /// when ToList reaches any other IUserCard.
    /// </summary>
    ICollection<IUserCard> IUserCl.UserCards { get => new CollectionAdapter<UserCard, IUserCard>(UserCards); set => UserCards = value?.Cast<UserCard>().ToList(); }

    [InverseProperty("UserCl")]
    public List<UserTech> UserTeches { get; set; } = new();

    ICollection<IUserTech> IUserCl.UserTeches { get => new CollectionAdapter<UserTech, IUserTech>(UserTeches); set => UserTeches = value?.Cast<UserTech>().ToList(); }

    [InverseProperty("UserCl")]
    public List<UserParms> UserParms { get; set; } = new();

    ICollection<IUserParms> IUserCl.UserParms { get => new CollectionAdapter<UserParms, IUserParms>(UserParms); set => UserParms = value?.Cast<UserParms>().ToList(); }
}

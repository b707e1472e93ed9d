using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFile : IKeyedEntity
{
    long IsnRefFile { get; set; }

    long? RefFileType { get; set; }

    long? IsnFileType { get; set; }

    string Name { get; set; }

    string Description { get; set; }

    long? IsnRefDoc { get; set; }

    long? KindDoc { get; set; }

    DateTime? InsDate { get; set; }

    long? InsWho { get; set; }

    IUserCl UserIns { get; set; }

    DateTime? UpdDate { get; set; }

    long? UpdWho { get; set; }

    IUserCl UserUpd { get; set; }

    IKeyedEntity Owner { get; set; }

    long? IsnObject { get; set; }

    IKeyedEntity MainOwner { get; set; }

    string RefFileTypeName { get; set; }

    Handle Contents { get; set; }

    long? Ordernum { get; set; }

    FileAccessMode? AccessMode { get; set; }

    long? Securlevel { get; set; }

    long? EpguFlag { get; set; }

    long? IsHidden { get; set; }

    long? DontdelFlag { get; set; }

    long? SendEnabled { get; set; }

    long? IsnRefFileBatch { get; set; }

    long? LockFlag { get; set; }

    string VersionNote { get; set; }

    long? ApplyEds { get; set; }

    ICollection<IRefFileAccess> RefFileAccesses { get; set; }

    ILibFilelink LibFilelink { get; set; }

    ICollection<IRefFileEds> RefFileEds { get; set; }

    string Category { get; set; }

    FileContentStorageType? GrStorage { get; set; }

    long? EdsCnt { get; set; }

    long? IsnUserLock { get; set; }

    IUserCl UserLock { get; set; }

    ISevAssociation SevAssociation { get; set; }

    ISevAssociation SevAssociationEtag { get; set; }

    string Tag { get; set; }
}

[Display(Name = "RefFile_name", ResourceType = typeof(Resources))]
internal class RefFile : KeyedEntity, IRefFile
{
    [Display(Name = "RefFile_IsnRefFile_name", ResourceType = typeof(Resources))]
    [Key]
    public long IsnRefFile { get; set; }

    [Display(Name = "RefFile_RefFileType_name", ResourceType = typeof(Resources))]
    public long? RefFileType { get; set; }

    [Display(Name = "RefFile_IsnFileType_name", ResourceType = typeof(Resources))]
    public long? IsnFileType { get; set; }

    [Display(Name = "RefFile_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = "RefFile_Description_name", ResourceType = typeof(Resources))]
    public string Description { get; set; }

    [Display(Name = "RefFile_IsnRefDoc_name", ResourceType = typeof(Resources))]
    public long? IsnRefDoc { get; set; }

    [Display(Name = "RefFile_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "RefFile_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "RefFile_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [ForeignKey(nameof(InsWho))]
    public UserCl UserIns { get; set; }

    IUserCl IRefFile.UserIns { get => UserIns; set => UserIns = (UserCl)value; }

    [Display(Name = "RefFile_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "RefFile_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [ForeignKey(nameof(UpdWho))]
    public UserCl UserUpd { get; set; }

    IUserCl IRefFile.UserUpd { get => UserUpd; set => UserUpd = (UserCl)value; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    [Display(Name = "RefFile_IsnObject_name", ResourceType = typeof(Resources))]
    public long? IsnObject { get; set; }

    [NotMapped]
    public IKeyedEntity MainOwner { get; set; }

    [Display(Name = "RefFile_RefFileTypeName_name", ResourceType = typeof(Resources))]
    public string RefFileTypeName { get; set; }

    [Display(Name = "RefFile_Contents_name", ResourceType = typeof(Resources))]
    public Handle Contents { get; set; }

    [Display(Name = "RefFile_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [Display(Name = "RefFile_AccessMode_name", ResourceType = typeof(Resources))]
    public FileAccessMode? AccessMode { get; set; }

    [Display(Name = "RefFile_Securlevel_name", ResourceType = typeof(Resources))]
    public long? Securlevel { get; set; }

    [Display(Name = "RefFile_EpguFlag_name", ResourceType = typeof(Resources))]
    public long? EpguFlag { get; set; }

    [Display(Name = "RefFile_IsHidden_name", ResourceType = typeof(Resources))]
    public long? IsHidden { get; set; }

    [Display(Name = "RefFile_DontdelFlag_name", ResourceType = typeof(Resources))]
    public long? DontdelFlag { get; set; }

    [Display(Name = "RefFile_SendEnabled_name", ResourceType = typeof(Resources))]
    public long? SendEnabled { get; set; }

    [Display(Name = "RefFile_IsnRefFileBatch_name", ResourceType = typeof(Resources))]
    public long? IsnRefFileBatch { get; set; }

    [Display(Name = "RefFile_LockFlag_name", ResourceType = typeof(Resources))]
    public long? LockFlag { get; set; }

    [Display(Name = "RefFile_VersionNote_name", ResourceType = typeof(Resources))]
    public string VersionNote { get; set; }

    [Display(Name = "RefFile_ApplyEds_name", ResourceType = typeof(Resources))]
    public long? ApplyEds { get; set; }

    public List<RefFileAccess> RefFileAccesses { get; set; } = new();

    ICollection<IRefFileAccess> IRefFile.RefFileAccesses { get => new CollectionAdapter<RefFileAccess, IRefFileAccess>(RefFileAccesses); set => RefFileAccesses = value?.Cast<RefFileAccess>().ToList(); }

    public LibFilelink LibFilelink { get; set; }

    ILibFilelink IRefFile.LibFilelink { get => LibFilelink; set => LibFilelink = (LibFilelink)value; }

    [InverseProperty("RefFile")]
    public List<RefFileEds> RefFileEds { get; set; } = new();

    ICollection<IRefFileEds> IRefFile.RefFileEds { get => new CollectionAdapter<RefFileEds, IRefFileEds>(RefFileEds); set => RefFileEds = value?.Cast<RefFileEds>().ToList(); }

    [Display(Name = "RefFile_Category_name", ResourceType = typeof(Resources))]
    public string Category { get; set; }

    [Display(Name = "RefFile_GrStorage_name", ResourceType = typeof(Resources))]
    public FileContentStorageType? GrStorage { get; set; }

    [Display(Name = "RefFile_EdsCnt_name", ResourceType = typeof(Resources))]
    public long? EdsCnt { get; set; }

    [Display(Name = "RefFile_IsnUserLock_name", ResourceType = typeof(Resources))]
    public long? IsnUserLock { get; set; }

    [ForeignKey(nameof(IsnUserLock))]
    public UserCl UserLock { get; set; }

    IUserCl IRefFile.UserLock { get => UserLock; set => UserLock = (UserCl)value; }

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [NotMapped]
    public ISevAssociation SevAssociationEtag { get; set; }

    [Display(Name = "RefFile_Tag_name", ResourceType = typeof(Resources))]
    public string Tag { get; set; }
}

using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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

    IRefFileEds RefFileEds { get; set; }

    string Category { get; set; }

    FileContentStorageType? GrStorage { get; set; }

    long? EdsCnt { get; set; }

    long? IsnUserLock { get; set; }

    IUserCl UserLock { get; set; }
}

internal class RefFile : KeyedEntity, IRefFile
{
    [Key]
    public long IsnRefFile { get; set; }

    public long? RefFileType { get; set; }

    public long? IsnFileType { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public long? IsnRefDoc { get; set; }

    public long? KindDoc { get; set; }

    public DateTime? InsDate { get; set; }

    public long? InsWho { get; set; }

    [ForeignKey(nameof(InsWho))]
    public UserCl UserIns { get; set; }

    IUserCl IRefFile.UserIns { get => UserIns; set => UserIns = (UserCl)value; }

    public DateTime? UpdDate { get; set; }

    public long? UpdWho { get; set; }

    [ForeignKey(nameof(UpdWho))]
    public UserCl UserUpd { get; set; }

    IUserCl IRefFile.UserUpd { get => UserUpd; set => UserUpd = (UserCl)value; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    public long? IsnObject { get; set; }

    [NotMapped]
    public IKeyedEntity MainOwner { get; set; }

    public string RefFileTypeName { get; set; }

    public Handle Contents { get; set; }

    public long? Ordernum { get; set; }

    public FileAccessMode? AccessMode { get; set; }

    public long? Securlevel { get; set; }

    public long? EpguFlag { get; set; }

    public long? IsHidden { get; set; }

    public long? DontdelFlag { get; set; }

    public long? SendEnabled { get; set; }

    public long? IsnRefFileBatch { get; set; }

    public long? LockFlag { get; set; }

    public string VersionNote { get; set; }

    public long? ApplyEds { get; set; }

    public List<RefFileAccess> RefFileAccesses { get; set; } = new();

    ICollection<IRefFileAccess> IRefFile.RefFileAccesses { get => new CollectionAdapter<RefFileAccess, IRefFileAccess>(RefFileAccesses); set => RefFileAccesses = value?.Cast<RefFileAccess>().ToList(); }

    public LibFilelink LibFilelink { get; set; }

    ILibFilelink IRefFile.LibFilelink { get => LibFilelink; set => LibFilelink = (LibFilelink)value; }

    public RefFileEds RefFileEds { get; set; }

    IRefFileEds IRefFile.RefFileEds { get => RefFileEds; set => RefFileEds = (RefFileEds)value; }

    public string Category { get; set; }

    public FileContentStorageType? GrStorage { get; set; }

    public long? EdsCnt { get; set; }

    public long? IsnUserLock { get; set; }

    [ForeignKey(nameof(IsnUserLock))]
    public UserCl UserLock { get; set; }

    IUserCl IRefFile.UserLock { get => UserLock; set => UserLock = (UserCl)value; }
}

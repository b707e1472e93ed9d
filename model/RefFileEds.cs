using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileEds : IKeyedEntity
{
    long? IsnRefFile { get; set; }

    long IsnRefFileEds { get; set; }

    IRefFile RefFile { get; set; }

    long? IsnSignKind { get; set; }

    DateTime? SigningDate { get; set; }

    string IdCertificate { get; set; }

    string CertificateOwner { get; set; }

    string DuePerson { get; set; }

    Handle EdsData { get; set; }

    long? EdsCertStatus { get; set; }

    long? EdsHashStatus { get; set; }

    DateTime? EdsStatusTime { get; set; }
}

internal class RefFileEds : KeyedEntity, IRefFileEds
{
    public long? IsnRefFile { get; set; }

    [Key]
    public long IsnRefFileEds { get; set; }

    [ForeignKey(nameof(IsnRefFile))]
    public RefFile RefFile { get; set; }

    IRefFile IRefFileEds.RefFile { get => RefFile; set => RefFile = (RefFile)value; }

    public long? IsnSignKind { get; set; }

    public DateTime? SigningDate { get; set; }

    public string IdCertificate { get; set; }

    public string CertificateOwner { get; set; }

    public string DuePerson { get; set; }

    public Handle EdsData { get; set; }

    public long? EdsCertStatus { get; set; }

    public long? EdsHashStatus { get; set; }

    public DateTime? EdsStatusTime { get; set; }
}

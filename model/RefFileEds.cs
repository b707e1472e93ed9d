/*
 * Maps a per-RefFile record of signing data: sign kind, signing date, certificate id and owner, a
 * Handle-typed payload, and several status values with their timestamps. Callers use IRefFileEds;
 * the internal class adds the EF Core key, foreign key and cascade rules. Only RefFile gets a
 * navigation property; the other ids are stored as bare numbers.
 */
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// Every member is a settable property, so both EF Core materialisation and callers fill the entity
/// through plain assignment with no validation in between.
/// </summary>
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

    /// <summary>
    /// Typed as Handle from the storage Blob namespace rather than as a string or byte array. How
    /// it becomes a column depends on how Handle is mapped, not on this property.
    /// </summary>
    Handle EdsData { get; set; }

    long? EdsCertStatus { get; set; }

    long? EdsHashStatus { get; set; }

    DateTime? EdsStatusTime { get; set; }

    long? MipaDigestId { get; set; }

    long? MipaValidity { get; set; }

    long? MipaAuthority { get; set; }

    string MipaAuthorityChecker { get; set; }

    DateTime? MipaAuthorityTime { get; set; }

    long? IsnUser { get; set; }
}

[Display(Name = "RefFileEds_name", ResourceType = typeof(Resources))]
internal class RefFileEds : KeyedEntity, IRefFileEds
{
    [Display(Name = "RefFileEds_IsnRefFile_name", ResourceType = typeof(Resources))]
    public long? IsnRefFile { get; set; }

    /// <summary>
    /// IsnRefFileEds is the single primary key. It is non-nullable, unlike IsnRefFile, so a row has
    /// a key value even when it links to no RefFile.
    /// </summary>
    [Display(Name = "RefFileEds_IsnRefFileEds_name", ResourceType = typeof(Resources))]
    [Key]
    public long IsnRefFileEds { get; set; }

    /// <summary>
    /// With a nullable IsnRefFile the link is optional. Deleting the RefFile deletes its dependent
    /// rows here instead of nulling their IsnRefFile.
    /// </summary>
    [ForeignKey(nameof(IsnRefFile))]
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public RefFile RefFile { get; set; }

    /// <summary>
    /// The setter casts to the concrete RefFile. Passing a different IRefFile implementation throws
    /// InvalidCastException, while null passes the cast and clears the navigation in memory.
    /// </summary>
    IRefFile IRefFileEds.RefFile { get => RefFile; set => RefFile = (RefFile)value; }

    [Display(Name = "RefFileEds_IsnSignKind_name", ResourceType = typeof(Resources))]
    public long? IsnSignKind { get; set; }

    [Display(Name = "RefFileEds_SigningDate_name", ResourceType = typeof(Resources))]
    public DateTime? SigningDate { get; set; }

    [Display(Name = "RefFileEds_IdCertificate_name", ResourceType = typeof(Resources))]
    public string IdCertificate { get; set; }

    [Display(Name = "RefFileEds_CertificateOwner_name", ResourceType = typeof(Resources))]
    public string CertificateOwner { get; set; }

    [Display(Name = "RefFileEds_DuePerson_name", ResourceType = typeof(Resources))]
    public string DuePerson { get; set; }

    [Display(Name = "RefFileEds_EdsData_name", ResourceType = typeof(Resources))]
    public Handle EdsData { get; set; }

    /// <summary>
    /// EdsCertStatus, EdsHashStatus and the Mipa numbers are plain nullable longs with no enum or
    /// range check. Any value, or null, is accepted as is.
    /// </summary>
    [Display(Name = "RefFileEds_EdsCertStatus_name", ResourceType = typeof(Resources))]
    public long? EdsCertStatus { get; set; }

    [Display(Name = "RefFileEds_EdsHashStatus_name", ResourceType = typeof(Resources))]
    public long? EdsHashStatus { get; set; }

    [Display(Name = "RefFileEds_EdsStatusTime_name", ResourceType = typeof(Resources))]
    public DateTime? EdsStatusTime { get; set; }

    [Display(Name = "RefFileEds_MipaDigestId_name", ResourceType = typeof(Resources))]
    public long? MipaDigestId { get; set; }

    [Display(Name = "RefFileEds_MipaValidity_name", ResourceType = typeof(Resources))]
    public long? MipaValidity { get; set; }

    [Display(Name = "RefFileEds_MipaAuthority_name", ResourceType = typeof(Resources))]
    public long? MipaAuthority { get; set; }

    [Display(Name = "RefFileEds_MipaAuthorityChecker_name", ResourceType = typeof(Resources))]
    public string MipaAuthorityChecker { get; set; }

    /// <summary>
    /// MipaAuthorityTime is kept apart from EdsStatusTime, so the two groups of status fields can
    /// be updated at different moments.
    /// </summary>
    [Display(Name = "RefFileEds_MipaAuthorityTime_name", ResourceType = typeof(Resources))]
    public DateTime? MipaAuthorityTime { get; set; }

    /// <summary>
    /// IsnUser has no navigation or ForeignKey attribute here, so no relationship is mapped from
    /// it.
    /// </summary>
    [Display(Name = "RefFileEds_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }
}

/*
 * Maps rows of raw bytes, each tied to an IsnRefFile value and an Ordernum, with a nullable
 * ComprFlag beside them. Callers use IFileContents, while the internal class holds the composite
 * key and the display-name attributes.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFileContents : IKeyedEntity
{
    long IsnRefFile { get; set; }

    long Ordernum { get; set; }

    byte[] Contents { get; set; }

    long? ComprFlag { get; set; }
}

/// <summary>
/// The composite key allows many rows per IsnRefFile as long as Ordernum differs: IsnRefFile 7 may
/// have rows with Ordernum 1 and 2, but a second row with 7 and 1 would clash with the key.
/// </summary>
[Display(Name = "FileContents_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnRefFile), nameof(Ordernum))]
internal class FileContents : KeyedEntity, IFileContents
{
    [Display(Name = "FileContents_IsnRefFile_name", ResourceType = typeof(Resources))]
    public long IsnRefFile { get; set; }

    [Display(Name = "FileContents_Ordernum_name", ResourceType = typeof(Resources))]
    public long Ordernum { get; set; }

    [Display(Name = "FileContents_Contents_name", ResourceType = typeof(Resources))]
    public byte[] Contents { get; set; }

    [Display(Name = "FileContents_ComprFlag_name", ResourceType = typeof(Resources))]
    public long? ComprFlag { get; set; }
}

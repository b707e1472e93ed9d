namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// The files added to a project draft with its save.
    /// </summary>
    public class AdditionalFilesCustomArg
    {
        public List<AdditionalFile> Files { get; set; } = new();
    }

    /// <summary>
    /// Where an added file comes from: a file of a card or project, a stream, a directory.
    /// </summary>
    public enum AdditionalFileSourceType
    {
        RefFile,
        FileStream,
        FilesDirectory,
    }

    /// <summary>
    /// An added file: its source, the existing file it comes from (for a RefFile source), its
    /// extension and shown name; the key of its stored entry is handed back through
    /// <see cref="Result"/>.
    /// </summary>
    public class AdditionalFile
    {
        public AdditionalFileSourceType SourceType { get; set; }

        public AdditionalFileRef RefFile { get; set; }

        public string Extension { get; set; }

        public string DisplayName { get; set; }

        public long? Result { get; private set; }

        /// <summary>
        /// Hands the stored entry's key back, unless one was handed back already.
        /// </summary>
        public void SetResultIfAssigned(long result) => Result ??= result;
    }

    /// <summary>
    /// The existing file an added file comes from (its key).
    /// </summary>
    public class AdditionalFileRef
    {
        public long FileId { get; set; }
    }
}

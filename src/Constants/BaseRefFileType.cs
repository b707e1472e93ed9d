namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// File owner kinds (RefFileType) that the signature logic treats apart from the cards:
    /// files of a buffer message, and files of a temporary card, which hold outside files put there
    /// to have their signatures checked.
    /// </summary>
    public static class BaseRefFileType
    {
        public const long Control = RefFileType.RefFileTempRc;
        public const long BufMessage = RefFileType.RefFileBufMessage;
    }
}

namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// The kinds of record that a file's KindDoc names, other than the three kinds of registration
    /// card (1, 2, 3, see <see cref="Helpers.DocPrjHelper.IsDocRcKindDoc"/>): the numbers that
    /// the file descriptor (RefFileLogicDescriptorDelo) writes for files of projects and of
    /// resolutions and their replies.
    /// </summary>
    public static class BaseDocKindDoc
    {
        public const long Resolution = 4;
        public const long Prj = 7;
    }
}

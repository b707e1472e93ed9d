namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// Attachment kinds as long constants. Because they are const, callers compile the numbers into
    /// their own assemblies, so changing a value requires rebuilding those callers.
    /// </summary>
    public static class RefFileType
    {
        public const long RefFileDoc = 1;
        public const long RefFileResolution = 2;
        public const long RefFileReply = 3;
        public const long RefFilePrj = 4;
        public const long RefFileVisaSign = 5;
        public const long RefFilePrjVersion = 6;
        public const long RefFileTempRc = 7;
        public const long RefFileUserAudit = 8;
        public const long RefFileBufMessage = 9;
        public const long RefFileVisaSignVersion = 10;

        /// <summary>
        /// The files that a copy puts on a temporary card first (the card's own kind).
        /// </summary>
        public const long Usual = RefFileTempRc;

        /// <summary>
        /// The signature sheets: the files of a visa or signature, whose sizes count apart from
        /// the main files when files are copied.
        /// </summary>
        public const long RefSignaturepages = RefFileVisaSign;

        /// <summary>
        /// The versions of the signature sheets (files of a visa or signature version), counted
        /// with the signature sheets.
        /// </summary>
        public const long ePl = RefFileVisaSignVersion;
    }
}

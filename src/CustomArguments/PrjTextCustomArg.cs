namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// How a project draft's save treats its text: replace the text (and the added files), keep
    /// the new text as a reference version, keep the old text as a version.
    /// </summary>
    public class PrjTextCustomArg
    {
        public bool ReplaceText { get; set; }

        public bool ReplaceAdditional { get; set; }

        public bool AddRtfVersionAsRef { get; set; }

        public bool AddOldTextAsVersion { get; set; }
    }
}

namespace Briraria.Delo.Platform.Storage
{
    /// <summary>
    /// Fixed values that the module's lookups are written against.
    /// </summary>
    public static class BrirariaConstValues
    {
        /// <summary>
        /// Values of DocTemplates.
        /// </summary>
        public static class DocTemplates
        {
            /// <summary>
            /// The category (DocTemplates.Categories) of the templates that are looked up by their
            /// name or their save-as name.
            /// </summary>
            public const string TemplateName = "Шаблон";
        }
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers.Constants
{
    /// <summary>
    /// The categories of the document templates offered for resolutions. A category's templates
    /// are named by its number and a dot before their own name (DocTemplates.NameTemplate
    /// "1.Agreed", "1.2.Agreed"), so the number with its dot is the prefix of their names, the
    /// category's due filter. A template named by one digit and the category's short name (a dot
    /// and the category name, "3.Резолюция") belongs to the category too. A name not listed here
    /// is taken as a category number itself.
    /// </summary>
    public static class DocTemplateCategories
    {
        private static readonly Dictionary<string, string> DueFilters = new()
        {
            { "Резолюция", "1." },
            { "Отчет", "2." },
        };

        /// <summary>
        /// The short name of the category: a dot and its name; true for a listed category.
        /// </summary>
        public static bool TryGetShortName(string categoryName, out string shortName)
        {
            shortName = "." + categoryName;
            return DueFilters.ContainsKey(categoryName);
        }

        /// <summary>
        /// The prefix of the names of the category's templates: the category number and a dot.
        /// </summary>
        public static string ConvertNameToDueFilter(string categoryName)
            => DueFilters.TryGetValue(categoryName, out var dueFilter) ? dueFilter : categoryName + ".";
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers.Constants
{
    /// <summary>
    /// The categories of the document templates offered for resolutions. A category's templates
    /// are named by its number and a dot before their own name (DocTemplates.NameTemplate
    /// "1.Agreed", "1.2.Agreed"), so the number with its dot is the prefix of their names, the
    /// category's due filter; the category's own template is named by one character before its
    /// short name. A name not listed here is taken as a category number itself.
    /// </summary>
    public static class DocTemplateCategories
    {
        private static readonly Dictionary<string, (string ShortName, string DueFilter)> Categories = new()
        {
            { "Резолюция", ("Р", "1.") },
            { "Отчет", ("О", "2.") },
        };

        /// <summary>
        /// The short name of a listed category; a name not listed is its own short name.
        /// </summary>
        public static bool TryGetShortName(string categoryName, out string shortName)
        {
            if (Categories.TryGetValue(categoryName, out var category))
            {
                shortName = category.ShortName;
                return true;
            }

            shortName = categoryName;
            return false;
        }

        /// <summary>
        /// The prefix of the names of the category's templates: the category number and a dot.
        /// </summary>
        public static string ConvertNameToDueFilter(string categoryName)
            => Categories.TryGetValue(categoryName, out var category) ? category.DueFilter : categoryName + ".";
    }
}

namespace Briraria.Delo.Platform.Storage.Helpers
{
    /// <summary>
    /// The numerator of a project's registration number: a number made of digits only, and the
    /// flags that the database numbering function (ecmnumerfunction2) answers with.
    /// </summary>
    public static class Numerator
    {
        public static class Flag
        {
            /// <summary>
            /// The number was taken.
            /// </summary>
            public const long OK = 1;
        }

        /// <summary>
        /// A numerator is a non-empty run of digits.
        /// </summary>
        public static bool IsValid(string numerator)
            => !string.IsNullOrEmpty(numerator) && numerator.All(char.IsAsciiDigit);
    }

    /// <summary>
    /// The row that the database numbering function answers with: the numerator row's key, the
    /// flag (<see cref="Numerator.Flag"/>) and its message.
    /// </summary>
    public class NumerFunction2Entry
    {
        public long? ResultNum { get; set; }

        public long? ResultFlag { get; set; }

        public string ResMessage { get; set; }
    }

    /// <summary>
    /// What the database numbering function numbers (its last argument): a card or a project.
    /// </summary>
    public enum NumeratorRouteKind
    {
        Doc = 1,
        Prj = 2,
    }

    /// <summary>
    /// The kind of a numbered document, as the numbering errors name it.
    /// </summary>
    public enum DocType
    {
        Doc,
        Prj,
    }

    /// <summary>
    /// A service that knows the file categories: the key of a category by its id; none when there
    /// is no such category.
    /// </summary>
    public interface IHasFileCategory
    {
        long? GetFileCategoryIsnFromIsl(long? isl);
    }
}

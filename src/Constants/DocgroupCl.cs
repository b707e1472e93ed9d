namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// The fixed places and flag characters of a docgroup's project template (DocgroupCl.PrjShablon)
    /// as the project's registration number reads them: the character at Pos.Prj.Number chooses how
    /// the number is built (a numerator, or one of the Number.Flag forms), and the template must
    /// reach Pos.Prj.Id.
    /// </summary>
    public static class DocgroupCl
    {
        public static class Pos
        {
            public static class Prj
            {
                /// <summary>
                /// The length the template must have at least.
                /// </summary>
                public const int Id = 2;

                /// <summary>
                /// The place of the number's flag character ("{2}" has '2' there).
                /// </summary>
                public const int Number = 1;
            }
        }

        public static class Symbol
        {
            public static class Flag
            {
                /// <summary>
                /// The number is taken from a numerator (PrjRc.Numerator).
                /// </summary>
                public const char UseNumerator = 'N';
            }
        }

        public static class Number
        {
            public static class Flag
            {
                /// <summary>
                /// The group's prefix (ClfValue), the last digit(s) of the year, the number.
                /// </summary>
                public const int YearShort = 0;

                /// <summary>
                /// The group's prefix (ClfValue) and the number.
                /// </summary>
                public const int YearLong = 1;

                /// <summary>
                /// The organization unit's code and the number.
                /// </summary>
                public const int UserOrgNum = 2;
            }
        }
    }
}

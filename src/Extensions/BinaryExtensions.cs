/*
 * Provides binary lookup over a list of keyed entities by comparing one string column of each
 * element to a search value. BinarySearch and BinaryAny both go through BinarySearchIndex.
 */
using Briraria.Platform.Storage;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class BinaryExtensions
    {
        /// <summary>
        /// Ignores its second argument. List.BinarySearch passes each probed element as a and the
        /// null search item as b, so the element's column is compared straight to the stored value.
        /// A null element ranks below it.
        /// </summary>
        class StringBinaryComparer<T> : IComparer<T> where T : class, IKeyedEntity
        {
            private readonly string _value;
            private readonly string _columnName;

            public StringBinaryComparer(string value, string columnName)
            {
                _value = value;
                _columnName = columnName;
            }

            public int Compare(T a, T b)
            {
                if (a == null)
                    return -1;

                return string.Compare((string)a[_columnName], _value);
            }
        }

        public static int BinarySearchIndex<T>(this IReadOnlyList<T> list, string value, string columnName = "Due")
            where T : class, IKeyedEntity
        {
            // The list must really be a List<T> sorted by string.Compare on that column. A miss
            // returns a negative number, and when keys repeat any one matching index may come
            // back.
            return ((List<T>)list).BinarySearch(default, new StringBinaryComparer<T>(value, columnName));
        }

        public static T BinarySearch<T>(this IReadOnlyList<T> list, string value, string columnName = "Due")
           where T : class, IKeyedEntity
        {
            int i = BinarySearchIndex(list, value, columnName);
            if (i > -1)
                return list[i];
            return null;
        }

        public static bool BinaryAny<T>(this IReadOnlyList<T> list, string value, string columnName = "Due")
            where T : class, IKeyedEntity
        {
            return BinarySearchIndex(list, value, columnName) > -1;
        }
    }
}

/*
 * Merges any number of parts, each giving per-type order values and per-type entries, into two
 * dictionaries keyed by type. The constructor walks the parts in order and throws on the first
 * type that a second part registers again.
 */
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    public class ExtProtMap
    {
        public Dictionary<Type, int> ExtProtOrderBy { get; }
        public Dictionary<Type, IExtProtType> ExtProtTypes { get; }

        public ExtProtMap(IEnumerable<IExtProtMapPart> parts = null)
        {
            ExtProtOrderBy = new Dictionary<Type, int>();
            ExtProtTypes = new Dictionary<Type, IExtProtType>();

            // A null or empty sequence leaves both dictionaries empty instead of failing.
            foreach (IExtProtMapPart part in parts ?? Array.Empty<IExtProtMapPart>())
            {
                foreach (KeyValuePair<Type, int> item in part.ExtProtOrderBy)
                    if (ExtProtOrderBy.ContainsKey(item.Key))
                        throw new InvalidOperationException($"Type {item.Key.FullName} already register in IExtProtMapPart (ExtProtOrderBy). {{ExtProtMap}}");
                    else
                        ExtProtOrderBy.Add(item.Key, item.Value);

                // Checked separately from the order map, so one type may appear in both.
                foreach (KeyValuePair<Type, IExtProtType> item in part.ExtProtTypes)
                    if (ExtProtTypes.ContainsKey(item.Key))
                        throw new InvalidOperationException($"Type {item.Key.FullName} already register in IExtProtMapPart (ExtProtTypes). {{ExtProtMap}}");
                    else
                        ExtProtTypes.Add(item.Key, item.Value);
            }
        }
    }
}

/*
 * Keeps an in-memory set of visited document ids per islSid key, shared by all requests that use
 * the same instance. RememberVisited adds an id and GetVisited returns the current set, or null if
 * there is none. Both methods first purge, at most about once a minute, every entry whose set has
 * not been read for 20 minutes. Sets are replaced rather than changed in place, so a set already
 * handed out does not see later additions. Subclasses receive each newly grown set through
 * RememberInner.
 */
using System.Collections.Concurrent;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Класс для кэширования значений и работы со свободной памятью,
    /// для одного сервиса кэш синхронизирует состояние между всеми запросами
    /// для синхронизации между сервисами нужны дополнительные действия
    /// </summary>
    public class VisitStoreCache : IVisitStoreCache
    {
        /// <summary>
        /// Reading Visited refreshes LastUse, so an entry stays alive as long as its set keeps
        /// being read.
        /// </summary>
        protected class VisitStore
        {
            private HashSet<long> _visited;

            public DateTime LastUse { get; private set; }

            public HashSet<long> Visited
            {
                get
                {
                    LastUse = DateTime.Now;
                    return _visited;
                }
            }

            /// <summary>
            /// Builds a copy that includes the new id and swaps it in. Without the lock, two
            /// concurrent calls could each copy the old set, and one of the ids would be lost.
            /// </summary>
            public void Remember(long isnDoc)
            {
                // захватываем лок для гарантии целостности данных
                lock (this)
                {
                    var newKeys = new HashSet<long>(_visited)
                    {
                        isnDoc
                    };
                    _visited = newKeys;
                }
            }

            public VisitStore(HashSet<long> visited)
            {
                LastUse = DateTime.Now;
                _visited = visited;
            }

            public VisitStore()
            {
                _visited = new HashSet<long>();
            }
        }

        protected readonly ConcurrentDictionary<long, VisitStore> Store = new();

        /// <summary>
        /// Moves the next purge one minute ahead, then removes entries last used more than 20
        /// minutes ago. The matches are copied to an array before any removal, so the dictionary is
        /// not changed while the query still enumerates it.
        /// </summary>
        private void ForgetUnused()
        {
            NeedClear = DateTime.Now.AddMinutes(1);
            DateTime checkDt = DateTime.Now.AddMinutes(-20);
            foreach (var kv in Store.Where(kv => kv.Value.LastUse < checkDt).ToArray())
            {
                Store.TryRemove(kv);
            }
        }

        /// <summary>
        /// Time after which the next call triggers ForgetUnused.
        /// </summary>
        protected DateTime NeedClear = DateTime.Now.AddMinutes(1);

        /// <summary>
        /// Called after every id that is actually new, with the updated set. The base version does
        /// nothing.
        /// </summary>
        protected virtual void RememberInner(long islSid, HashSet<long> visited)
        {
        }

        public void RememberVisited(long islSid, long isnDoc)
        {
            if (NeedClear < DateTime.Now)
            {
                ForgetUnused();
            }

            if (!Store.TryGetValue(islSid, out var visitStore))
            {
                visitStore = new VisitStore();
                Store[islSid] = visitStore;
            }

            // A repeated id returns here, without copying the set or calling RememberInner.
            if (visitStore.Visited.Contains(isnDoc))
            {
                return;
            }

            visitStore.Remember(isnDoc);
            RememberInner(islSid, visitStore.Visited);
        }

        /// <summary>
        /// Returns null when the key was never recorded or its entry has been purged.
        /// </summary>
        public HashSet<long>? GetVisited(long islSid)
        {
            if (NeedClear < DateTime.Now)
            {
                ForgetUnused();
            }

            if (Store.TryGetValue(islSid, out var visitStore))
            {
                return visitStore.Visited;
            }

            return null;
        }
    }
}

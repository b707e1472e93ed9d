/*
 * Holds visited document numbers and the time they were last used. Remember swaps in a copy
 * holding the new number under a lock, so it never changes a set already returned by Visited.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services
{
    internal class VisitStore
    {
        public HashSet<long> Visited
        {
            get
            {
                LastUse = DateTime.Now;
                return visited;
            }
        }
        public DateTime LastUse;
        private HashSet<long> visited = new HashSet<long>();

        public void Remember(long isnDoc)
        {
            LastUse = DateTime.Now;
            // A known number returns before any copy, with LastUse already updated.
            if (visited.Contains(isnDoc))
                return;
            lock (this)
            {
                var vis = new HashSet<long>(visited);
                vis.Add(isnDoc);
                visited = vis;
            }
        }
    }
}

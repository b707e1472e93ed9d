/*
 * Records isnDoc values per islSid and returns them as a set, so duplicates collapse.
 */
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services
{
    public interface IVisitStoreCache
    {
        void RememberVisited(long islSid, long isnDoc);

        HashSet<long> GetVisited(long islSid);
    }
}

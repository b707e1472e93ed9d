/*
 * Lazily yields the cached events at or after _from across the collected pages in order, stopping
 * after Count of them.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.EventCache;

internal class EventCacheFragment
{
    public int Count { get; }

    private List<EventCachePage> _pages;
    private long _from;

    public EventCacheFragment(List<EventCachePage> pages = null, long from = 0, int count = 0)
    {
        _pages = pages;
        _from = from;
        Count = count;
    }

    public IEnumerable<IEvntFeed> GetEvents()
    {
        return _pages
            .SelectMany(page => page.GetEvents(_from))
            .Take(Count);
    }
}

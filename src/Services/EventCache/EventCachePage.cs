/*
 * Fixed-size array of feed events filled front to back, with range checks and a search by event
 * number that rely on ascending IslEvent order.
 */
using System.Collections;

using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.EventCache;

internal class EventCachePage
{
    public int Count => _count;
    private int _count = 0;
    private readonly IEvntFeed[] _events;

    public EventCachePage(int pageSize)
    {
        _events = new IEvntFeed[pageSize];
    }

    /// <summary>
    /// Copies events until the page is full and returns how many it took, so the caller can pass
    /// the rest to a new page.
    /// </summary>
    public int AddEvents(IEnumerable<IEvntFeed> events)
    {
        int cnt = 0;
        foreach (var e in events)
        {
            if (_count + cnt == _events.Length)
                break;

            _events[_count + cnt] = e;
            cnt++;
        }

        // The count is raised only after the slots are written.
        _ = Interlocked.Add(ref _count, cnt);

        return cnt;
    }

    /// <summary>
    /// Needs a non-empty page. Example: events 10, 20, 30 and fromIsn 15 make the search return ~1,
    /// so the segment holds 20 and 30.
    /// </summary>
    public ArraySegment<IEvntFeed> GetEvents(long fromIsn)
    {
        if (_events[_count - 1].IslEvent < fromIsn)
            return ArraySegment<IEvntFeed>.Empty;

        int idx = 0;
        if (_events[0].IslEvent < fromIsn)
            idx = Array.BinarySearch(_events, 0, _count, fromIsn, new EventComparer());

        if (idx < 0)
            idx = ~idx;

        return new ArraySegment<IEvntFeed>(_events, idx, _count - idx);
    }

    public bool ContainsIsn(long isn)
    {
        if (_count == 0)
            return false;

        return _events[0].IslEvent <= isn && _events[_count - 1].IslEvent >= isn;
    }

    public bool ContainsHigherOrEqual(long isn)
    {
        if (_count == 0)
            return false;

        return _events[_count - 1].IslEvent >= isn;
    }

    public bool ContainsLowerOrEqual(long isn)
    {
        if (_count == 0)
            return false;

        return _events[0].IslEvent <= isn;
    }

    private class EventComparer: IComparer
    {
        public int Compare(object x, object y)
        {
            // Unwraps either argument to its IslEvent, so the comparer works with the searched
            // number on either side.
            if (x is IEvntFeed ev1)
                x = ev1.IslEvent.Value;
            if (y is IEvntFeed ev2)
                y = ev2.IslEvent.Value;

            return ((long)x).CompareTo((long)y);
        }
    }
}

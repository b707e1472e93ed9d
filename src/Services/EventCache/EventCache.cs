/*
 * Keeps feed events in memory as a ring of fixed-size pages. AddEvents fills the newest page and
 * appends new ones, dropping the oldest page when the ring is full; TryGetCacheFragment
 * binary-searches for the page holding a starting event number and collects the pages after it
 * into a fragment. The searches rely on events arriving in ascending IslEvent order, and one
 * reader-writer lock guards the ring.
 */
using System.Collections;
using System.Threading;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;

namespace Briraria.Delo.Platform.Storage.Services.EventCache;

internal class EventCache
{
    private readonly EventCachePage[] _buffer;
    private readonly int _pageSize;

    /// <summary>
    /// _head is the newest page's slot and _tail the oldest; starting _head at the last slot makes
    /// the first Enqueue land in slot 0.
    /// </summary>
    private int _head;
    private int _tail;

    public EventCache(int pageCount, int pageSize)
    {
        _buffer = new EventCachePage[pageCount];
        _pageSize = pageSize;
        _tail = 0;
        _head = _buffer.Length - 1;
    }

    public int Count { get; private set; }
    public bool IsEmpty => Count == 0;
    public bool IsFull => Count == _buffer.Length;
    public int Capacity => _buffer.Length;

    /// <summary>
    /// Recursion is enabled because AddEvents holds the write lock while calling Enqueue and
    /// Dequeue, which take it again.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    public void AddEvents(List<IEvntFeed> events)
    {
        _lock.EnterWriteLock();
        try
        {
            if (IsEmpty)
                Enqueue(new EventCachePage(_pageSize));

            var count = _buffer[_head].AddEvents(events);
            if (count == events.Count)
                return;

            // Example with page size 100: if the newest page has room for 10 and 250 events
            // arrive, the other 240 fill new pages of 100, 100 and 40.
            foreach (var chunk in events.Skip(count).Chunk(_pageSize))
            {
                if (IsFull)
                    Dequeue();

                Enqueue(new EventCachePage(_pageSize));
                _buffer[_head].AddEvents(chunk);
            }
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    public bool TryGetCacheFragment(long from, int count,
                                    out EventCacheFragment cacheFragment)
    {
        var pages = new List<EventCachePage>();
        var sum = 0;

        cacheFragment = null;

        _lock.EnterReadLock();
        try
        {
            // False means the cache does not reach back to from, either because it is empty or its
            // oldest event is newer.
            if (IsEmpty || !_buffer[_tail].ContainsLowerOrEqual(from))
                return false;

            // No cached event is at or after from, so an empty fragment is returned as a valid
            // answer.
            if (!_buffer[_head].ContainsHigherOrEqual(from))
            {
                cacheFragment = new EventCacheFragment(pages, from, count);
                return true;
            }

            var idx = FindContainingPageIndex(from);
            // Pages are collected until they hold more than count plus one page of events, since
            // the first page may hold events before from, or until the newest page is passed.
            do
            {
                var page = _buffer[Loop(idx)];
                pages.Add(page);
                sum += page.Count;
                idx++;
            } while (sum <= (count + _pageSize) && Loop(idx) != Loop(_head + 1));
        }
        finally
        {
            _lock.ExitReadLock();
        }

        // The fragment limit is the requested count, not the sum of page counts.
        cacheFragment = new(pages, from, count);
        return true;
    }

    private class EventCachePageComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x is EventCachePage p1)
                return ComparePage(p1, (long)y);

            if (y is EventCachePage p2)
                return ComparePage(p2, (long)x) * -1;

            throw new ArgumentException(SystemErrors.EVENT_CACHE_PAGE_COMPARE_INVALID_ARGUMENTS);
        }

        /// <summary>
        /// Returns 0 when the page's range holds isn, -1 when the whole page lies below it, and 1
        /// when it starts above isn or is empty.
        /// </summary>
        private int ComparePage(EventCachePage page, long isn)
        {
            if (page.ContainsLowerOrEqual(isn))
                if (page.ContainsHigherOrEqual(isn))
                    return 0;
                else
                    return -1;

            return 1;
        }
    }

    private int FindContainingPageIndex(long isn)
    {
        // Unwrapped ring: slots _tail to _head are in order. Wrapped ring: if slot 0 starts at or
        // below isn, search slots 0 to _head, otherwise _tail to the end.
        if (_head > _tail)
            return Array.BinarySearch(_buffer, _tail, Count, isn, new EventCachePageComparer());

        if (_buffer[0].ContainsLowerOrEqual(isn))
            return Array.BinarySearch(_buffer, 0, _head + 1, isn, new EventCachePageComparer());

        return Array.BinarySearch(_buffer, _tail, Capacity - _tail, isn, new EventCachePageComparer());
    }

    private void Enqueue(EventCachePage value)
    {
        _lock.EnterWriteLock();
        try
        {
            if (IsFull)
                throw new IndexOutOfRangeException(SystemErrors.EVENT_CACHE_OVERFLOW);

            _head = Loop(_head + 1);
            _buffer[_head] = value;
            Count++;
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    private void Dequeue()
    {
        _lock.EnterWriteLock();
        try
        {
            if (IsEmpty)
                throw new InvalidOperationException(SystemErrors.EVENT_CACHE_EMPTY_DEQUEUE);

            _buffer[_tail] = null;
            _tail = Loop(_tail + 1);
            Count--;
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    private int Loop(int val) => val % _buffer.Length;
}

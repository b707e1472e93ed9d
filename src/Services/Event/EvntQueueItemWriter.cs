/*
 * Queues feed events in memory and later turns them into event queue rows, one per subscription,
 * saved in a single SaveChangesAsync call. WriteAsync works out the upper-cased table name, the
 * state flag and the default event kind from an entity type and state, then hands off to Write,
 * which only appends an EvntQueueItemDesc to _events. FlushAsync adds the after-create events
 * taken from the data context, splits each item's flags to fit the Flags column, builds the rows
 * and saves, so nothing reaches the database until it runs.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using JetBrains.Annotations;

using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Event;

/// <summary>
/// Holds one queued event between Write and FlushAsync; every value is copied as is onto each row
/// made from it.
/// </summary>
internal class EvntQueueItemDesc
{
    public FeedEventKind KindEvent { get; set; }

    public string TableName { get; set; }

    /// <summary>
    /// Called at flush time for each row rather than at Write, so the id reflects the entity's key
    /// as it is when FlushAsync runs.
    /// </summary>
    public Func<object> GetObjectId { get; set; }

    public string DueDocgroup { get; set; }

    public string Flags { get; set; }

    public long? DataI1 { get; set; }

    public string DataS1 { get; set; }

    public DateTime? DataD1 { get; set; }

    public long? DataI2 { get; set; }

    public string DataS2 { get; set; }

    public DateTime? DataD2 { get; set; }

    public long? DataI3 { get; set; }

    public string DataS3 { get; set; }

    public DateTime? DataD3 { get; set; }

    public long? DataI4 { get; set; }

    public string DataS4 { get; set; }

    public DateTime? DataD4 { get; set; }

    public long? DataI5 { get; set; }

    public string DataS5 { get; set; }

    public DateTime? DataD5 { get; set; }

}

public class EvntQueueItemWriter
{
    /// <summary>
    /// Prefix of the state flag, to which the upper-cased table name is appended, giving "U_DOCS"
    /// for a modified row of a table named DOCS.
    /// </summary>
    public static readonly Dictionary<EntityState, string> FlagsByState = new Dictionary<EntityState, string>
   {
        { EntityState.Added,    "I_" },
        { EntityState.Modified, "U_" },
        { EntityState.Deleted,  "D_" },
    };

    private readonly IDataContext _dataContext;
    private readonly DataContextHelperService _dataContextHelper;

    /// <summary>
    /// Pending events in write order, cleared only by a FlushAsync that gets as far as its save.
    /// </summary>
    private readonly List<EvntQueueItemDesc> _events = new();

    public EvntQueueItemWriter(IDataContext dataContext, DataContextHelperService dataContextHelper)
    {
        _dataContext = dataContext;
        _dataContextHelper = dataContextHelper;
    }

    /// <summary>
    /// When true, FlushAsync returns at once, keeping the queued events and not taking the
    /// after-create events from the data context.
    /// </summary>
    public bool FreezeFlush { get; set; }

    public Task WriteAsync<T>([NotNull] Func<object> getObjectId,
        EntityState entityState,
        FeedEventKind? kindEvent = null,
        bool setFlagState = true,
        string flags = null,
        string dueDocgroup = null,
        long? dataI1 = null,
        string dataS1 = null,
        DateTime? dataD1 = null,
        long? dataI2 = null,
        string dataS2 = null,
        DateTime? dataD2 = null,
        long? dataI3 = null,
        string dataS3 = null,
        DateTime? dataD3 = null,
        long? dataI4 = null,
        string dataS4 = null,
        DateTime? dataD4 = null,
        long? dataI5 = null,
        string dataS5 = null,
        DateTime? dataD5 = null,
        CancellationToken cancellationToken = default)
        where T: class, IKeyedEntity
        => WriteAsync(typeof(T), getObjectId, entityState,
            kindEvent, setFlagState,
            flags, dueDocgroup,
            dataI1, dataS1, dataD1,
            dataI2, dataS2, dataD2,
            dataI3, dataS3, dataD3,
            dataI4, dataS4, dataD4,
            dataI5, dataS5, dataD5, cancellationToken);
    public async Task WriteAsync(Type type, [NotNull] Func<object> getObjectId,
        EntityState entityState,
        FeedEventKind? kindEvent = null,
        bool setFlagState = true,
        string flags = null,
        string dueDocgroup = null,
        long? dataI1 = null,
        string dataS1 = null,
        DateTime? dataD1 = null,
        long? dataI2 = null,
        string dataS2 = null,
        DateTime? dataD2 = null,
        long? dataI3 = null,
        string dataS3 = null,
        DateTime? dataD3 = null,
        long? dataI4 = null,
        string dataS4 = null,
        DateTime? dataD4 = null,
        long? dataI5 = null,
        string dataS5 = null,
        DateTime? dataD5 = null,
        CancellationToken cancellationToken = default)
    {
        // Only states for which HasAnyChange holds are accepted; with setFlagState the state must
        // also be one of the three keys of FlagsByState.
        if (!entityState.HasAnyChange())
            throw new ArgumentException($"Invalid entity state value ({entityState})");

        var dbModel = await _dataContextHelper.GetDbModelAsync(cancellationToken);
        // The table name comes from the cached db model for the type and is upper-cased;
        // FlushAsync later looks it up by this exact text.
        var tableName = dbModel.GetTableDbNameByInterface(type).ToUpper();

        // Example: Modified on table DOCS with flags "X" gives "U_DOCS,X"; with setFlagState false
        // it gives "X", and with neither it stays empty.
        var entryFlags = "";
        if (setFlagState)
            entryFlags += FlagsByState[entityState] + tableName;

        if (!string.IsNullOrEmpty(flags))
            entryFlags += (String.IsNullOrEmpty(entryFlags) ? flags : "," + flags);

        // Without an explicit kind, Added maps to KindCreated and every other accepted state,
        // Deleted included, to KindChanged.
        if (!kindEvent.HasValue)
            if (entityState == EntityState.Added)
                kindEvent = FeedEventKind.KindCreated;
            else
                kindEvent = FeedEventKind.KindChanged;

        Write(kindEvent.Value, tableName, entryFlags, getObjectId, dueDocgroup,
            dataI1, dataS1, dataD1,
            dataI2, dataS2, dataD2,
            dataI3, dataS3, dataD3,
            dataI4, dataS4, dataD4,
            dataI5, dataS5, dataD5);
    }

    /// <summary>
    /// Appends the event with the table name and flags exactly as given, adding no state flag or
    /// upper-casing; FlushAsync throws if the table name matches no briraria object name.
    /// </summary>
    public void Write(FeedEventKind kindEvent,
                      string tableName,
                      string flags,
                      Func<object> getObjectId,
                      string dueDocgroup = null,
                      long? dataI1 = null,
                      string dataS1 = null,
                      DateTime? dataD1 = null,
                      long? dataI2 = null,
                      string dataS2 = null,
                      DateTime? dataD2 = null,
                      long? dataI3 = null,
                      string dataS3 = null,
                      DateTime? dataD3 = null,
                      long? dataI4 = null,
                      string dataS4 = null,
                      DateTime? dataD4 = null,
                      long? dataI5 = null,
                      string dataS5 = null,
                      DateTime? dataD5 = null)
    {
        _events.Add(new EvntQueueItemDesc
        {
            KindEvent = kindEvent,
            TableName = tableName,
            GetObjectId = getObjectId,
            Flags = flags,
            DueDocgroup = dueDocgroup,
            DataI1 = dataI1,
            DataS1 = dataS1,
            DataD1 = dataD1,
            DataI2 = dataI2,
            DataS2 = dataS2,
            DataD2 = dataD2,
            DataI3 = dataI3,
            DataS3 = dataS3,
            DataD3 = dataD3,
            DataI4 = dataI4,
            DataS4 = dataS4,
            DataD4 = dataD4,
            DataI5 = dataI5,
            DataS5 = dataS5,
            DataD5 = dataD5,
        });
    }
    public async Task FlushAsync(IMiddlewareContext context)
    {
        if (FreezeFlush)
            return;

        // Events asked for on the context outside its entries' changes (a card that becomes new).
        foreach (var (tableName, entity) in _dataContext.TakeAfterCreateEventsLocal())
        {
            // The object lookup uses this table name as returned, while the flag uses its
            // upper-invariant form; the id is the entity's first key value.
            Write(FeedEventKind.KindCreated, tableName, FlagsByState[EntityState.Added] + tableName.ToUpperInvariant(),
                () => entity.KeyValues.FirstOrDefault());
        }

        if (_events.Count == 0)
            return;

        // The closing SaveChangesAsync would persist every pending change in the context, so the
        // flush refuses to run while any tracked entry still has one.
        if (_dataContext.ChangeTracker.Entries().Any(p => p.State.HasAnyChange()))
            throw new InvalidOperationException("Cannot Flush on not empty tracker.");

        var brirariaObjects = await _dataContextHelper.BrirariaObjectCachingService.GetOrAddAsync(context.CancellationToken);

        var evntSubs = await _dataContextHelper.Cache.GetOrCreateTableAsync<IEvntSubscription>(context.CancellationToken);

        var dbModel = await _dataContextHelper.DbModelCachingService.GetOrAddAsync(context.CancellationToken);
        // Length of the event queue item's Flags column, used as the piece size for Split.
        int limitFlagsSize = Convert.ToInt32(dbModel.GetColumnLengthByTypeAndColumnName(typeof(IEvntQueueItem), "Flags"));

        foreach (var item in _events)
        {
            // An unknown table aborts the flush; rows built for earlier items stay added in the
            // tracker and _events is not cleared.
            if (!brirariaObjects.BrirariaObjectsByObjectName.TryGetValue(item.TableName, out var brirariaObject))
                throw new InvalidOperationException("briraria_object not found - " + item.TableName);

            long? kindObject = brirariaObject.IsnBrirariaObjects;
            if (kindObject == 114)
                kindObject = 4; // таблица вложений передается как вложение документа (только для Package)

            // Чтобы не обрезались длинные строки - разбиваем их на короткие
            foreach (var shortFlags in Split(item.Flags, limitFlagsSize))
            {
                // Each item yields flag pieces times subscriptions rows: two pieces and three
                // subscriptions give six rows with the same data.
                foreach (var subs in evntSubs)
                {
                    var row = _dataContext.CreateEvntQueueItem();
                    row.IsnSubscription = subs.IsnSubscription.Value;
                    row.KindEvent = item.KindEvent;
                    row.KindObject = kindObject.Value;
                    var id = item.GetObjectId();
                    // A long id is stored with the "ISN#" prefix; any other id is stored by its
                    // ToString alone.
                    row.ObjectId = (id is long ? "ISN#" : string.Empty) + id.ToString();
                    row.DueDocgroup = item.DueDocgroup;
                    row.Flags = shortFlags;
                    row.DataI1 = item.DataI1;
                    row.DataS1 = item.DataS1;
                    row.DataD1 = item.DataD1;
                    row.DataI2 = item.DataI2;
                    row.DataS2 = item.DataS2;
                    row.DataD2 = item.DataD2;
                    row.DataI3 = item.DataI3;
                    row.DataS3 = item.DataS3;
                    row.DataD3 = item.DataD3;
                    row.DataI4 = item.DataI4;
                    row.DataS4 = item.DataS4;
                    row.DataD4 = item.DataD4;
                    row.DataI5 = item.DataI5;
                    row.DataS5 = item.DataS5;
                    row.DataD5 = item.DataD5;

                    _dataContext.SetAddedState(row);
                }
            }
        }
        // The queue is emptied before saving, so if SaveChangesAsync throws the events are not
        // kept while the built rows stay added.
        _events.Clear();

        await _dataContext.SaveChangesAsync(context.CancellationToken);
    }

    /// <summary>
    /// Проходим по каждой строке, если рзмер строки + 2 - не привышает размер колонки `,flags` - то берем ее целиком,
    /// если же есть , то разбиваем на предельные строки
    /// строка с одним длинные флагом - будет обрезана
    /// </summary>
    private static IEnumerable<string> Split(string str, int chunkSize)
    {
        // Every piece is wrapped in commas so each flag in it reads as ",NAME,"; an empty list
        // yields one empty piece, so the item still gets rows.
        if (string.IsNullOrEmpty(str))
            yield return String.Empty;
        else if (str.Length <= chunkSize - 2)
            yield return "," + str + ",";
        else
        {
            String temp = String.Empty;
            foreach (var chunk in str.Split(','))
            {
                // Example with chunkSize 10 and "AAA,BBB,CCC": ",AAA,BBB," is 9 long, adding CCC
                // would make 13, so it is yielded and ",CCC," forms the next piece.
                if ((temp + "," + chunk + ",").Length > chunkSize)
                {
                    yield return (temp + ",");
                    temp = String.Empty;
                }
                temp += "," + chunk;
            }

            if (!string.IsNullOrEmpty(temp))
                yield return (temp + ",");
        }
    }


}

using System.Runtime.CompilerServices;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Events of the queue asked for on a data context, outside the change of its entries: they are
    /// held by the context until the event writer of that context flushes its events.
    /// </summary>
    public static class DataContextEventExtensions
    {
        private static readonly ConditionalWeakTable<IDataContext, List<(string TableName, IKeyedEntity Entity)>> _afterCreateEvents = new();

        /// <summary>
        /// Asks for the events that a new row of the table raises, for an entity that is stored
        /// already (a card whose kind changed counts as a new card of that kind).
        /// </summary>
        public static void AppendAfterCreateEventsLocal(this IDataContext dataContext, string tableName, IKeyedEntity entity)
        {
            lock (_afterCreateEvents)
            {
                _afterCreateEvents.GetOrCreateValue(dataContext).Add((tableName, entity));
            }
        }

        /// <summary>
        /// The after-create events asked for on the context, taken away from it.
        /// </summary>
        public static List<(string TableName, IKeyedEntity Entity)> TakeAfterCreateEventsLocal(this IDataContext dataContext)
        {
            lock (_afterCreateEvents)
            {
                if (!_afterCreateEvents.TryGetValue(dataContext, out var events))
                {
                    return new();
                }

                _afterCreateEvents.Remove(dataContext);
                return events;
            }
        }
    }
}

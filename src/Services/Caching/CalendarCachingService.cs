/*
 * Caches one Calendar that maps each calendar date to its date type. GetFunc reads the dates from
 * the CalendarCls table, and GetCalendarAsync serves the result through the base GetOrAddAsync.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    public class CalendarCachingService : BaseSingleObjectCachingService<IDataContext, IDataContextCaching, Calendar>
    {
        #region Constants

        /// <summary>
        /// Only ICalendarCl is listed, with no alternate key column and no multi-key flag.
        /// </summary>
        private static readonly Dictionary<string, (string AltKeyColumnName, bool IsMultiKey)> _entityInterfaces = new Dictionary<string, (string, bool)>
        {
            { nameof(ICalendarCl), (null!, false) },
        };

        #endregion

        #region Properties

        protected override string ServiceName => "Calendar";

        #endregion

        #region Constructors

        public CalendarCachingService(BaseCachingServiceDependencies deps)
            : base(deps, _entityInterfaces)
        {
        }

        #endregion

        protected override async Task<Calendar> GetFunc(IDataContextCaching dbContext, CancellationToken cancellationToken)
        {
            // Rows are sorted by DateType before they are grouped by date, so each date keeps its
            // lowest type: a date stored with types 2 and 1 maps to 1. Sorting nullable values
            // puts a null DateType first, and for such a date DateType!.Value then throws.
            return new Calendar(
                (await dbContext.CalendarCls
                    .AsNoTracking()
                    .ToArrayAsync(cancellationToken))
                .OrderBy(p => p.DateType)
                .GroupBy(p => p.DateCalendar)
                .Select(p => p.First())
                .ToDictionary(p => p.DateCalendar, p => p.DateType!.Value));
        }
    
        /// <summary>
        /// The calendar by which cards of the kind count their terms (the working calendar).
        /// </summary>
        public Task<Calendar> GetCalendarAsync(long? idFdocGroup, CancellationToken cancellationToken = default)
            => GetOrAddAsync(cancellationToken);
    }
}

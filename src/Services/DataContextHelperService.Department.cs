using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// What the department logic asks of the data: the database procedure that moves a unit into
    /// a cabinet, and the duplicate check limited to the rows that hold a fixed value in one column.
    /// </summary>
    public partial class DataContextHelperService
    {
        /// <summary>
        /// Moves what the unit holds into the given cabinet in the database.
        /// </summary>
        public Task DepMoveToCabinetAsync(string due, long isnCabinet, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select dep_move_to_cabinet({due}, {isnCabinet})", cancellationToken);

        /// <summary>
        /// Returns true when another entity of type T, tracked or stored, holds the same values as
        /// the entity in every listed column, among those whose column field equals value. For
        /// example, field CardFlag with value 1 and column CardName finds another card unit of the
        /// same card name.
        /// </summary>
        public Task<bool> EntityHasDoubleValueAsync<T>(EntityEntry entityEntry, string field, object value, CancellationToken cancellationToken, params string[] columns) where T : class, IKeyedEntity
        {
            IEnumerable<(string Field, string ParamName, bool UseField, object Value)> newColumns = columns
                .Select(p => (Field: p, ParamName: p, UseField: true, Value: (object)null))
                .Append((Field: field, ParamName: field, UseField: false, Value: value));
            return DataContextHelperServiceExtensions.EntityHasDoubleValueAsync(this, entityEntry, DataContext.AsQueryable<T>(), newColumns, cancellationToken, false);
        }

        /// <summary>
        /// The same check with column sets (the column, then the references that hold it; see
        /// DataContextHelperServiceExtensions.ColumnsOf). For example, field OwnerFlag with value 1
        /// and the sets { IsnDossier, Dossier } finds another owner of the same dossier.
        /// </summary>
        public Task<bool> EntityHasDoubleValueAsync<T>(EntityEntry entityEntry, string field, object value, CancellationToken cancellationToken, params string[][] columns) where T : class, IKeyedEntity
        {
            var newColumns = DataContextHelperServiceExtensions.ColumnsOf((IKeyedEntity)entityEntry.Entity, columns)
                .Append((Field: field, ParamName: field, UseField: false, Value: value));
            return DataContextHelperServiceExtensions.EntityHasDoubleValueAsync(this, entityEntry, DataContext.AsQueryable<T>(), newColumns, cancellationToken, false);
        }
    }
}

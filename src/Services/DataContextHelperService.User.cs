using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// What the user record's logic asks of the data: the user functions override, the changes of
    /// a record's child rows, a card's docgroup rows, and the database's work on a saved user.
    /// </summary>
    public partial class DataContextHelperService
    {
        public IUserClFunctionsOverride UserClFunctions => ServiceProvider.GetRequiredService<IUserClFunctionsOverride>();

        /// <summary>
        /// Whether the operation adds, changes or deletes rows that belong to the entry's record
        /// (rows whose foreign key names it): of any type when anyType is true, else only of the
        /// given entity interfaces.
        /// </summary>
        public bool HasChangesInCollections(EntityEntry entityEntry, bool anyType, params Type[] types)
        {
            var parentType = entityEntry.Metadata;
            foreach (var entry in DataContext.ChangeTracker.Entries())
            {
                if (entry.Entity == entityEntry.Entity || !entry.State.HasAnyChange())
                    continue;
                if (!anyType && !types.Contains(entry.Entity.GetDataContextMainInterface()))
                    continue;
                foreach (var foreignKey in entry.Metadata.GetForeignKeys().Where(p => p.PrincipalEntityType.IsAssignableFrom(parentType)))
                {
                    var values = entry.State == EntityState.Deleted ? entry.OriginalValues : entry.CurrentValues;
                    if (foreignKey.Properties.Zip(foreignKey.PrincipalKey.Properties)
                        .All(p => Equals(values[p.First], entityEntry.CurrentValues[p.Second]) || Equals(values[p.First], entityEntry.OriginalValues[p.Second])))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The docgroup rows of a user's card (the user and the card's department), tracked so that
        /// the logic may delete them.
        /// </summary>
        public async Task<List<IUserCardDocgroup>> GetUserCardDocgroupListAsync(IUserCard userCard, CancellationToken cancellationToken = default)
            => await DataContext.UserCardDocgroups
                .Where(p => p.IsnLclassif == userCard.IsnLclassif && p.DueCard == userCard.Due)
                .ToListAsync(cancellationToken);

        /// <summary>
        /// Copies, in the database, the parameters of one owner (-99: the template) to a user as the
        /// given user; the mode tells the routine how to treat the parameters the user already has.
        /// </summary>
        public Task CopyUserParmAsync(long isnWho, long isnFrom, long isnTo, long mode, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select copy_user_parm({isnWho}, {isnFrom}, {isnTo}, {mode})", cancellationToken);

        /// <summary>
        /// The database's own work on a saved user record.
        /// </summary>
        public Task UserSaveAsync(long isnUser, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select user_save({isnUser})", cancellationToken);
    }
}

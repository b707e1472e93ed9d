using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Queries that several services share.
    /// </summary>
    public static class Queries
    {
        /// <summary>
        /// The cabinets of a user's card.
        /// </summary>
        public static IQueryable<IUserCabinet> UserCabinets(IUserCard userCard, IDataContext dataContext)
            => dataContext.UserCabinets.Where(p => p.IsnLclassif == userCard.IsnLclassif && p.Due == userCard.Due);
    }
}

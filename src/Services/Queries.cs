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

        /// <summary>
        /// The links of a project (its own rows: IsnRefDoc its key, KindDoc 7).
        /// </summary>
        public static IQueryable<IRefLink> RefLinks(IPrjRc prjRc, IDataContext dataContext)
        {
            var isnPrj = prjRc.IsnPrj;
            return dataContext.RefLinks.Where(p => p.IsnRefDoc == isnPrj && p.KindDoc == (long)LinkedDocType.Task);
        }

        /// <summary>
        /// The record that a link points at (its number, date and docgroup), by the link's
        /// IsnLinkedDoc and KindLinkedDoc.
        /// </summary>
        public static IQueryable<IRefLinkOwner> LinkedOwner(IRefLink refLink, IDataContext dataContext)
        {
            var isnLinkedDoc = refLink.IsnLinkedDoc;
            var kindLinkedDoc = refLink.KindLinkedDoc;
            return dataContext.RefLinkOwners.Where(p => p.IsnLinkedDoc == isnLinkedDoc && p.KindLinkedDoc == kindLinkedDoc);
        }
    }
}

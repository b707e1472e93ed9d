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
        /// The record that a link points at (its number, date and docgroup), by the link's
        /// IsnLinkedDoc and KindLinkedDoc.
        /// </summary>
        public static IQueryable<IRefLinkOwner> LinkedOwner(IRefLink refLink, IDataContext dataContext)
        {
            var isnLinkedDoc = refLink.IsnLinkedDoc;
            var kindLinkedDoc = refLink.KindLinkedDoc;
            return dataContext.RefLinkOwners.Where(p => p.IsnLinkedDoc == isnLinkedDoc && p.KindLinkedDoc == kindLinkedDoc);
        }

        /// <summary>
        /// The links of a project (its key, record kind 7).
        /// </summary>
        public static IQueryable<IRefLink> RefLinks(IPrjRc prjRc, IDataContext dataContext)
        {
            var isnPrj = prjRc.IsnPrj;
            return dataContext.RefLinks.Where(p => p.IsnRefDoc == isnPrj && p.KindDoc == (long)LinkedDocType.Task);
        }

        /// <summary>
        /// The link back from the linked record: the two records swapped, of the pair link type of
        /// the link's type.
        /// </summary>
        public static IQueryable<IRefLink> PareLink(IRefLink refLink, IDataContext dataContext)
        {
            var isnRefDoc = refLink.IsnRefDoc;
            var isnLinkedDoc = refLink.IsnLinkedDoc;
            var isnCllink = refLink.IsnCllink;
            return dataContext.RefLinks.Where(p => p.IsnRefDoc == isnLinkedDoc && p.IsnLinkedDoc == isnRefDoc
                && dataContext.LinkCls.Any(l => l.IsnLclassif == isnCllink && l.IsnPareLink == p.IsnCllink));
        }
    }
}

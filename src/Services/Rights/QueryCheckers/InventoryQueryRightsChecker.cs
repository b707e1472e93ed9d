/*
 * Filters inventory rows to those whose card the user may read. KindDoc selects which read view is
 * consulted, and IsnDocRc is matched against the card key in that view. Any query of a type other
 * than IInventory throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    /// <summary>
    /// Keeps the inventory rows whose card the user may read: a project card for kind 7, a
    /// registration card otherwise.
    /// </summary>
    public class InventoryQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(IInventory),
        };

        public InventoryQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
        }

        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            if (context.Source is not IQueryable<IInventory> inventory)
                throw WrongTypeException<T>(nameof(AddRightsCheckInner));

            // Example: a row with KindDoc 7 needs a row in PrjRcReadViews with IsnPrj equal to its
            // IsnDocRc. A row with any other KindDoc is checked against DocRcReadViews with IsnDoc
            // instead.
            context.Source = inventory.ModifyQueryInsidePaging(q => q.Where(p => p.KindDoc == 7L
                ? DataContext.PrjRcReadViews.Any(v => v.IsnLclassif == UserId && v.IsnPrj == p.IsnDocRc)
                : DataContext.DocRcReadViews.Any(v => v.IsnLclassif == UserId && v.IsnDoc == p.IsnDocRc))) as IQueryable<T>;
        }
    }
}

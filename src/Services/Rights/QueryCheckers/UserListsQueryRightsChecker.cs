/*
 * Limits user lists, and the items in them, to lists the current user can see. Lists are filtered
 * by owner directly, and items are joined to the visible lists through IsnList. Any other element
 * type throws.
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
    /// Keeps the user's own lists, the common ones (owner -99) and those with no owner (0), and the
    /// items of those lists.
    /// </summary>
    public class UserListsQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(IUserLists),
            typeof(IListItems),
        };

        public UserListsQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
        }

        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            var userId = UserId;
            // For example, user 42 sees lists whose IsnLclassif is 42, -99 or 0, but not a list
            // owned by 17.
            var lists = DataContext.UserLists.Where(p => p.IsnLclassif == userId || p.IsnLclassif == -99 || p.IsnLclassif == 0);
            context.Source = context.Source switch
            {
                IQueryable<IUserLists> q => q.ModifyQueryInsidePaging(l => l.Where(p => p.IsnLclassif == userId || p.IsnLclassif == -99 || p.IsnLclassif == 0)) as IQueryable<T>,
                IQueryable<IListItems> q => q.ModifyQueryInsidePaging(i => i.Join(lists, i => i.IsnList, l => l.IsnList, (i, l) => i)) as IQueryable<T>,
                _ => throw WrongTypeException<T>(nameof(AddRightsCheckInner)),
            };
        }
    }
}

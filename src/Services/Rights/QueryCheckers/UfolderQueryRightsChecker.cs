/*
 * Limits folder queries to folders the user owns or has been granted. Folders, access lists and
 * folder contents are all joined to one shared set of visible folders. That set is keyed by
 * IsnRefUfolder, and a type outside the supported set throws.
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
    /// Keeps the user's own folders and those shared with the user, with their access lists and
    /// contents.
    /// </summary>
    public class UfolderQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(IUfolder),
            typeof(IUfolderAccess),
            typeof(IRefUfolder),
        };

        public UfolderQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
        }

        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            var userId = UserId;
            // A folder is visible if IsnUser is the current user, or if some access row on it
            // names the user as grantee. For example, user 42 sees folder 10 owned by user 7 when
            // an access row pairs folder 10 with grantee 42.
            var folders = DataContext.Ufolders.Where(f => f.IsnUser == userId
                || DataContext.UfolderAccesses.Any(a => a.IsnUfolder == f.IsnRefUfolder && a.IsnGrantee == userId));
            // Access rows join the visible folders through IsnUfolder, while folders and contents
            // join through IsnRefUfolder. Rows of folders that are not visible are dropped.
            context.Source = context.Source switch
            {
                IQueryable<IUfolder> q => q.ModifyQueryInsidePaging(f => f.Join(folders, f => f.IsnRefUfolder, v => v.IsnRefUfolder, (f, v) => f)) as IQueryable<T>,
                IQueryable<IUfolderAccess> q => q.ModifyQueryInsidePaging(a => a.Join(folders, a => a.IsnUfolder, v => v.IsnRefUfolder, (a, v) => a)) as IQueryable<T>,
                IQueryable<IRefUfolder> q => q.ModifyQueryInsidePaging(r => r.Join(folders, r => r.IsnRefUfolder, v => v.IsnRefUfolder, (r, v) => r)) as IQueryable<T>,
                _ => throw WrongTypeException<T>(nameof(AddRightsCheckInner)),
            };
        }
    }
}

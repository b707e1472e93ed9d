/*
 * Guards notification subscriptions and user addresses. Every query needs the ManageNotifications
 * absolute right, or it fails with NO_RIGHT. Individual subscriptions and user e-mail rows are
 * further limited to the current user, while general subscriptions pass through unfiltered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    /// <summary>
    /// Subscriptions to notifications are read with the notification-management right, and a
    /// user's own subscriptions and addresses only by that user.
    /// </summary>
    public class NtfyQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(INtfySubscription),
            typeof(INtfyIndSubscription),
            typeof(INtfyUserEmail),
        };

        public NtfyQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
        }

        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            if (!User.HasDeloRight(AbsoluteRightDelo.ManageNotifications))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ManageNotifications);

            // A local copy, so the query expressions capture a plain value rather than the
            // checker's property.
            var userId = UserId;
            // INtfySubscription falls to the default arm and keeps its source as is; only the
            // per-user types get the IsnUser filter.
            context.Source = context.Source switch
            {
                IQueryable<INtfyIndSubscription> q => q.ModifyQueryInsidePaging(s => s.Where(p => p.IsnUser == userId)) as IQueryable<T>,
                IQueryable<INtfyUserEmail> q => q.ModifyQueryInsidePaging(s => s.Where(p => p.IsnUser == userId)) as IQueryable<T>,
                _ => context.Source,
            };
        }
    }
}

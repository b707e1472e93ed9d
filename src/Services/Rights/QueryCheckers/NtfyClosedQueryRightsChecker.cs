/*
 * Refuses every query on the notification reference books unless the user holds both the Admin
 * absolute right and the NotificationManage technical right. When both are present, the query
 * passes through unchanged, since no filter is added.
 */
using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    /// <summary>
    /// The reference books of notifications are closed to all but administrators who manage
    /// notifications.
    /// </summary>
    public class NtfyClosedQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(INtfyPeriodicity),
            typeof(INtfyOperation),
            typeof(INtfyMsgText),
            typeof(INtfyEvent),
        };

        public NtfyClosedQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
        }

        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            // The Admin check runs first, so a user who lacks both rights gets the Admin error.
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);

            // Holding Admin alone is not enough; this technical right is also required.
            if (!User.HasTechRight(TechRightDelo.NotificationManage))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.NotificationManage);
        }
    }
}

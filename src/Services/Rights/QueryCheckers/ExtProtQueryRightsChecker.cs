/*
 * Gates queries over external protocol entities on the caller's rights rather than filtering rows.
 * Both the administrator Delo right and the ProtVigruz technical right are required, and the admin
 * check runs first.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using System;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    public class ExtProtQueryRightsChecker : BaseQueryRightsChecker
    {
        public ExtProtQueryRightsChecker(
            IServiceProvider serviceProvider,
            User user
        )
            : base(serviceProvider, user)
        {
        }

        public static readonly Type[] SupportedTypes = new Type[]
        {
            typeof(IExtProt),
            typeof(IExtProtOperTypes)
        };

        /// <summary>
        /// The context is never changed: the method either throws or returns, so a user holding
        /// both rights gets the query unrestricted.
        /// </summary>
        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            // A user lacking both rights gets the Admin error, never the ProtVigruz one.
            if (!UserExtensions.HasDeloRight(User, AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
            }

            // Admins are not exempt; they also need this technical right.
            if (!UserExtensions.HasTechRight(User, TechRightDelo.ProtVigruz))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.ProtVigruz);
            }
        }
    }
}

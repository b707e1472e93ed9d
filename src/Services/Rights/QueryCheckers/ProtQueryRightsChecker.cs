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
    /// The system protocol is read as a whole by administrators; others read it through the
    /// protocol of the objects that they may read.
    /// </summary>
    public class ProtQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(IProt),
            typeof(IProtInfo),
        };

        public ProtQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
        }

        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
        }
    }
}

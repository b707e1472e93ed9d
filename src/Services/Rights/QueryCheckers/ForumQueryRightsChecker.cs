using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    /// <summary>
    /// Forums of cards. The project forum (IPrjForum) is read with its project
    /// (<see cref="PrjQueryRightsChecker"/>), so no type of this module is left to this checker.
    /// </summary>
    public class ForumQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>();

        public ForumQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
        }

        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
            => throw WrongTypeException<T>(nameof(AddRightsCheckInner));
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    /// <summary>
    /// Keeps the files that the user may read, by the kind of their owner: the kind the request names,
    /// else the one its owner implies; the rules are those of <see cref="IRefFileQueryRightsChecker"/>.
    /// </summary>
    public class RefFileQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(IRefFile),
            typeof(IRefFileAccess),
            typeof(IRefFileEds),
        };

        public RefFileQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
        }

        protected override async Task AddRightsCheckInnerAsync<T>(QueryContext<T> context)
        {
            var rules = ServiceProvider.GetRequiredService<IRefFileQueryRightsChecker>();
            if (rules.PassWhenLinked(context))
                return;

            var refFileType = context.GetRefFileTypeArgument(ServiceProvider.GetRequiredService<RefFileTypeMap>());
            if (refFileType == 0)
                refFileType = rules.GetRefFileTypeFromLinked(context);

            if (!await rules.CheckRightsAsync(context, refFileType))
                throw DeniedEntityAccessException<T>(nameof(AddRightsCheckInnerAsync));
        }
    }
}

/*
 * Handles saving user setting records. For a newly added record it fills a missing user id with
 * the current user's UserId and a missing timestamp with the database's current UTC time. The
 * rights check lets a record through when it belongs to the current user or has no user. Otherwise
 * the record passes only if the user-rights helper grants the current user rights over that user;
 * if not, it raises a business error naming the Users tech right.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class UserSettingMutationLogic : BaseMutationLogic
    {
        public UserSettingMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var settings = (IUserSetting)entityEntry.Entity;
            if (entityEntry.State == EntityState.Added)
            {
                settings.UserId ??= UserId;
                // ??= awaits the database time only when TimeStamp is null, so a timestamp the
                // caller supplied is kept and no query is made.
                settings.TimeStamp ??= await DbDateTime.UtcNowAsync(cancellationToken);
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var settings = (IUserSetting)entityEntry.Entity;
            // Evaluation stops before the rights query when the setting is the caller's own or has
            // a null UserId, so .Value is reached only for a non-null id.
            if (settings.UserId != UserId && settings.UserId != null && !await UserRightsHelperService.
                HasUsersRightForUserAsync(settings.UserId.Value, cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT",
                                                                              TechRightNames.Users);
            }
        }

    }
}

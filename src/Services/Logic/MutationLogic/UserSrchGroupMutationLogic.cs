/*
 * Checks rights before a user search group record is saved, in three steps that each throw on
 * failure. The first goes through ClassifHelper for the UsersSrchGroup right. The second requires
 * the Users tech right. The third requires rights over the user that owns the group.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage.Middleware;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Properties = Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class UserSrchGroupMutationLogic : BaseMutationLogic
    {
        public UserSrchGroupMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {

        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var srchGroup = (IUserSrchGroup)entityEntry.Entity;
            // Runs first, so its outcome takes precedence over the two checks below.
            ClassifHelper.ClassifCheckRights(Context, TechRightDelo.UsersSrchGroup);

            if (!User.HasTechRight(TechRightDelo.Users))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", Properties.Resources.UserCl_name);
            }

            // IsnUser.Value throws InvalidOperationException if the group has no user, before any
            // rights query is made.
            if (!await DataContextHelper.UserRightsHelper().HasUsersRightForUserAsync(srchGroup.IsnUser.Value, cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }
        }
    }
}

/*
 * Mutation logic for ISendPackage, with no rights check. After a change it requires that the
 * package has a sender. For a package that is not being deleted and has an IsnAddress, it also
 * requires that the address belongs to that sender. The sender is the citizen when IsnCitizen is
 * set, and otherwise the organization keyed by DueOrganiz. The sender's address list is loaded and
 * searched for the package's IsnAddress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage;
using Briraria.Delo.Platform.Storage.Extensions;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class SendPackageMutationLogic : BaseMutationLogic
    {
        public SendPackageMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context) : base(serviceProvider, context) { }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken token = default)
        {
            var sendPackage = (ISendPackage)entityEntry.Entity;
            // A package needs either a citizen or an organization sender. This test comes before
            // the Deleted check, so it also applies to deletions.
            if (!sendPackage.IsnCitizen.HasValue && string.IsNullOrEmpty(sendPackage.DueOrganiz))
                throw new InvalidOperationException( SystemErrors.PACKAGE_WITHOUT_SENDLER);

            if(entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Deleted)
                return;

            if (sendPackage.IsnAddress != null)
            {
                IEnumerable<IAddress> addresses = null;
                // IsnCitizen takes precedence: if both IsnCitizen and DueOrganiz are set, only the
                // citizen's addresses are consulted.
                if (sendPackage.IsnCitizen.HasValue)
                {
                    var citizen = await DataContextHelper.GetEntityByPrimaryKeyAsync<ICitizen>(sendPackage.IsnCitizen, token);
                    addresses = await DataContextHelper.GetAddressListAsync(citizen, token);
                }
                else
                {
                    var organiz = await DataContextHelper.GetEntityByPrimaryKeyAsync<IOrganizCl>(sendPackage.DueOrganiz, token);
                    addresses = await DataContextHelper.GetAddressListAsync(organiz, token);
                }

                // ADDRESS_MISSMATCH is raised when no address of the chosen sender has an
                // IsnAddress equal to the package's.
                if (!addresses.Any(a => a.IsnAddress == sendPackage.IsnAddress))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ADDRESS_MISSMATCH");
            }
        }
    }
}

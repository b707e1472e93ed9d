/*
 * Guards and records changes to MIPA digest entities within the mutation pipeline supplied by
 * BaseMutationLogic. The rights check demands both the Admin and the MIPA absolute rights.
 * Protocol writing records one entry for an insertion or a deletion, and one entry per watched
 * field on modification. After a deletion, the post-logic detaches every RefFileEd that pointed to
 * the removed digest.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <inheritdoc />
    public class MipaDigestMutationLogic : BaseMutationLogic
    {
        /// <inheritdoc />
        public MipaDigestMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <inheritdoc />
        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var mipaDigest = (IMipaDigest)entityEntry.Entity;
            // Admin is checked before MIPA, so a user lacking both rights gets the error naming
            // Admin; only a user holding both rights passes.
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
            }

            if (!User.HasDeloRight(AbsoluteRightDelo.MIPA))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.MIPA);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var mipa = (IMipaDigest)entityEntry.Entity;
            // Only the Added, Modified and Deleted states write protocol entries; any other state
            // returns without recording anything.
            if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
            {
                ProtWrite.Write(mipa, "MIP", "I", "I", "BAS", null, () => mipa.Id);
            }
            else if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Modified)
            {
                // The two field checks are independent, so a change touching both RevokedAt and
                // DuePerson writes two entries, and a modification touching neither writes none.
                if (entityEntry.AnyFieldsChanged(nameof(mipa.RevokedAt)))
                {
                    ProtWrite.Write(entity: mipa, tableId: "MIP", operId: "U", suboperId: "U", operDescribe: "STS", refIsn: mipa.Id);
                }
                if (entityEntry.AnyFieldsChanged(nameof(mipa.DuePerson)))
                {
                    ProtWrite.Write(entity: mipa, tableId: "MIP", operId: "U", suboperId: "U", operDescribe: "DEP", refIsn: mipa.Id);
                }
            }
            else if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Deleted)
            {
                ProtWrite.Write(entity: mipa, tableId: "MIP", operId: "D", suboperId: "D", operDescribe: "DEL", refIsn: mipa.Id);
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Post-logic applies only to deletions; inserts and updates leave referencing files
            // untouched.
            if (entityEntry.State != Microsoft.EntityFrameworkCore.EntityState.Deleted)
            {
                return;
            }

            // The pattern match returns quietly if the entity is not an IMipaDigest, instead of
            // failing on a cast.
            if (!(entityEntry.Entity is IMipaDigest mipaDigest))
            {
                return;
            }

            // The clean-up runs on an IDataContext resolved from the provider that
            // SaveScopedChangesAsync hands to the callback, not on this logic's own context.
            await SaveScopedChangesAsync((provider) =>
            {
                var context = provider.GetRequiredService<IDataContext>();

                // ToList loads all referencing rows first; each one then has its digest link and
                // every MIPA-derived field reset to null, so no file keeps verification data from
                // the removed digest.
                var refFiles = context.RefFileEds.Where(p => p.MipaDigestId == mipaDigest.Id).ToList();
                foreach (var refFile in refFiles)
                {
                    refFile.MipaDigestId = null;
                    refFile.MipaValidity = null;
                    refFile.MipaAuthority = null;
                    refFile.MipaAuthorityChecker = null;
                    refFile.MipaAuthorityTime = null;
                }
                return Task.CompletedTask;
            }, cancellationToken: cancellationToken);
        }
    }
}

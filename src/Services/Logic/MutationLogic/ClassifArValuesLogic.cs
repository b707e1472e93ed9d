/*
 * Guards IArOrganizValue and IArCitizenValue rows during a save. Pre logic refuses deletion and
 * applies base logic from each cached descriptor registered for the row's owner. On add, it also
 * refuses a second value row for the same citizen or node. The rights check finds the parent
 * organization or citizen entry. It then delegates to ClassifMutationLogic2.VerifyRights with the
 * tech right that SupportedTypes maps to the row's main interface.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class ClassifArValuesLogic : BaseMutationLogic
    {
        /// <summary>
        /// Maps each handled interface to the tech right checked for it. CheckRightsAsync indexes
        /// this map with the entity's main interface, so an interface missing here raises
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<Type, TechRightBase> SupportedTypes = new Dictionary<Type, TechRightBase>
        {
            { typeof(IArOrganizValue), TechRightDelo.OrganizList },
            { typeof(IArCitizenValue), TechRightDelo.Citizens }
        };

        public ClassifArValuesLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // Value rows cannot be removed through this logic. Deletion fails with a system error
            // naming whichever kind of row it is, before any cache or database work.
            if (entityEntry.State == EntityState.Deleted)
            {
                throw new InvalidOperationException(entityEntry.Entity is IArCitizenValue ? SystemErrors.AR_CITIZEN_VALUE_CAN_NOT_BE_DELETED : 
                    SystemErrors.AR_ORGANIZ_VALUE_CAN_NOT_BE_DELETED);
            }

            var caching = ServiceProvider.GetRequiredService<ArDescriptCachingService>();
            //получаем кэш
            var descriptsCache = await caching.GetOrAddAsync(cancellationToken);
            // GetValueOrDefault yields null when the owner has no descriptors, and the null check
            // below then skips the loop.
            var arDescripts = descriptsCache.ArDescriptsByOwner.GetValueOrDefault(ArValueHelperService.Owner(entityEntry.Entity));
            // The helper wraps this entity, and each descriptor for its owner is applied to it in
            // turn.
            var arValueHelper = await DataContextHelper.ArValueHelperAsync((IKeyedEntity)entityEntry.Entity, cancellationToken: cancellationToken);
            if (arDescripts != null)
            {
                foreach (var arDescript in arDescripts)
                {
                    arValueHelper.ApplyBaseLogic(arDescript);
                }
            }

            // Only inserts are checked for duplicates. Each citizen or organization node may have
            // one value row, counted against rows already in the database.
            if (entityEntry.State == EntityState.Added)
            {
                switch (entityEntry.Entity)
                {
                    case IArCitizenValue arCitizenValue:
                        if (await DataContext.ArCitizenValues.Where(p => p.IsnCitizen == arCitizenValue.IsnCitizen)
                                .AnyAsync(cancellationToken))
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                                "ENTITY_DOUBLE", Resources.ArCitizenValue_name);
                        }

                        break;

                    case IArOrganizValue arOrganizValue:
                        if (await DataContext.ArOrganizValues.Where(p => p.IsnNode == arOrganizValue.IsnNode)
                                .AnyAsync(cancellationToken))
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                                "ENTITY_DOUBLE", Resources.ArOrganizValue_name);
                        }

                        break;
                }
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // A detached row is not saved, so it needs no rights check.
            if (entityEntry.State == EntityState.Detached)
                return;

            var mainInterface = entityEntry.Entity.GetDataContextMainInterface();
            // Stays null for any entity that is neither kind, which then reaches VerifyRights with
            // no parent entry.
            EntityEntry parentEntityEntry = null;
            switch (entityEntry.Entity)
            {
                case IArOrganizValue arOrganizValue:
                    // Rights depend on the parent record, so the organization loaded through
                    // OrganizCl supplies the parent entry.
                    var organizCl =
                        await DataContextHelper.GetEntityFromReferenceAsync(arOrganizValue, p => p.OrganizCl,
                            cancellationToken);
                    parentEntityEntry = DataContext.Entry(organizCl);
                    break;
                case IArCitizenValue citizenValue:
                    var citizen =
                        await DataContextHelper.GetEntityFromReferenceAsync(citizenValue, p => p.Citizen,
                            cancellationToken);
                    parentEntityEntry = DataContext.Entry(citizen);
                    break;
            }

            // Both the value entry and its parent entry go to the shared check, together with the
            // right mapped for this kind of row.
            ClassifMutationLogic2.VerifyRights(Context,User,entityEntry, parentEntityEntry, SupportedTypes[mainInterface]);
        }
        
    }
}

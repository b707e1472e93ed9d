/*
 * Keeps the polymorphic owner fields of address records in step with their owning entity, for
 * owners whose main interface is IOrganizCl or ICitizen. FixPolymorphicKindAsync rewrites kind,
 * key and Owner reference on addresses touched by a change. FixPolymorphicKeyAsync only fills
 * addresses that still lack a positive owner key. Both methods read the owner's key property name
 * and kind value from one static map.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Correctors
{
    public class PolymorphicCorrectorAddress : IPolymorphicCorrector
    {
        /// <summary>
        /// Maps an owner's main interface to the name of its key property, read through the entity
        /// indexer, and the number written into KindOwner; an owner type missing here makes both
        /// methods return without doing anything.
        /// </summary>
        private static readonly Dictionary<Type, (string IkKey, long OwnerKind)> _addressKeys = new()
        {
            [typeof(IOrganizCl)] = ("IsnNode", 106),
            [typeof(ICitizen)] = ("IsnCitizen", 109)
        };

        /// <inheritdoc />
        public Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
        {
            // && binds tighter than ||, so this returns early when the state is neither accepted
            // by IsAddOrUpdate nor Unchanged, or when the owner type has no entry in the map.
            if (!entry.State.IsAddOrUpdate() && entry.State != EntityState.Unchanged || !_addressKeys.ContainsKey(entry.Entity.GetDataContextMainInterface()))
            {
                return Task.CompletedTask;
            }

            var entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();
            var (ikKey, ownerKindValue) = _addressKeys[mainInterface];
            // A null key becomes 0 here, so the id > 0 test below leaves IsnOwner as it is while
            // the owner has no positive key yet.
            var id = ((long?)entity[ikKey]).GetValueOrDefault();

            foreach (IAddress address in (IEnumerable<IAddress>)entity["Addresses"])
            {
                //если сам владелец был дописан|модифицирован или сам адрес стал тоже другим - выполняем фикс
                if (!entry.State.HasAnyChange() && !dataContextHelper.DataContext.Entry(address).State.HasAnyChange())
                {
                    continue;
                }
                // Kind and Owner are written even when the key is not yet known, so a later key
                // fix only has IsnOwner left to fill.
                address.KindOwner = ownerKindValue;
                if (id > 0)
                {
                    address.IsnOwner = (long?)entity[ikKey];
                }
                address.Owner = entity;
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task FixPolymorphicKeyAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            if (entry == null)
            {
                return Task.CompletedTask;
            }

            if (!entry.State.IsAddOrUpdate())
            {
                return Task.CompletedTask;
            }

            var entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();

            if (!_addressKeys.TryGetValue(mainInterface, out var value))
            {
                return Task.CompletedTask;
            }

            var (ikKey, _) = value;
            var addresses = (IEnumerable<IAddress>)entity["Addresses"];
            if (addresses.NullableAny())
            {
                foreach (var address in addresses)
                {
                    // Only missing or non-positive keys are filled: with the owner's IsnNode at
                    // 42, an address holding 0 gets 42 and one holding 17 keeps 17.
                    if (address.IsnOwner is null or <= 0)
                    {
                        // .Value throws InvalidOperationException if the owner's key property is
                        // still null at this point.
                        address.IsnOwner = ((long?)entity[ikKey]).Value;
                    }
                }
            }

            return Task.CompletedTask;
        }
    }
}

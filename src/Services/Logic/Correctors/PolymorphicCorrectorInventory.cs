/*
 * Links inventory records (Inventories) to their owning document, whose main interface is IPrjRc
 * or IDocRc. Both public methods hand each record to FixInventory, which sets IsnDocRc when the
 * owner key is positive and always sets KindDoc and Doc. FixPolymorphicKindAsync limits this to
 * records where the owner or the record has changes. FixPolymorphicKeyAsync applies it to every
 * inventory of an owner in a state IsAddOrUpdate accepts, so there the kind and reference are
 * rewritten as well as the key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Correctors
{
    public class PolymorphicCorrectorInventory : IPolymorphicCorrector
    {
        /// <summary>
        /// IPrjRc reads its key from IsnPrj and IDocRc from IsnDoc; the second value is what
        /// FixInventory writes into KindDoc.
        /// </summary>
        private static readonly Dictionary<Type, (string IkKey, long OwnerKind)> _inventoryKeys = new()
        {
            [typeof(IPrjRc)] = ("IsnPrj", 7),
            [typeof(IDocRc)] = ("IsnDoc", 3)
        };

        /// <inheritdoc />
        public Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
        {
            // TryGetValue does both the type check and the lookup, so value is ready for the
            // deconstruction below when the guard passes.
            if (!entry.State.IsAddOrUpdate() && entry.State != EntityState.Unchanged || !_inventoryKeys.TryGetValue(entry.Entity.GetDataContextMainInterface(), out var value))
            {
                return Task.CompletedTask;
            }

            var entity = (IKeyedEntity)entry.Entity;
            var (ikKey, ownerKindValue) = value;
            foreach (IInventory inventory in (IEnumerable<IInventory>)entity["Inventories"])
            {
                //если сам владелец был дописан/модифицирован или сама опись стала тоже другой - выполняем фикс
                if (dataContextHelper.DataContext.Entry(inventory).State.HasAnyChange() || entry.State.HasAnyChange())
                {
                    FixInventory(entity, inventory, ikKey, ownerKindValue);
                }

            }

            return Task.CompletedTask;
        }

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

            if (!_inventoryKeys.TryGetValue(mainInterface, out var value))
            {
                return Task.CompletedTask;
            }

            var (ikKey, ownerKindValue) = value;

            //обновим поля свзанные с владельцем для наборов действующих в рамках тек транзакции
            var inventories = (IEnumerable<IInventory>)entity["Inventories"];
            if (inventories.NullableAny())
            {
                foreach (var inventory in inventories)
                {
                    // Unlike the kind pass, no change check is made here, so every inventory of an
                    // added or updated owner is rewritten, including an IsnDocRc that is already
                    // positive.
                    FixInventory(entity, inventory, ikKey, ownerKindValue);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Shared by both passes so the same three fields are written the same way.
        /// </summary>
        private static void FixInventory(IKeyedEntity entity, IInventory inventory, string key, long type)
        {
            var idDocRc = (long?)entity[key];
            // A null key compares as false, so IsnDocRc keeps its value both for a null and for a
            // non-positive key; with IsnPrj 15 it becomes 15.
            if (idDocRc > 0)
            {
                inventory.IsnDocRc = idDocRc;
            }

            inventory.KindDoc = type;
            inventory.Doc = entity;
        }
    }
}

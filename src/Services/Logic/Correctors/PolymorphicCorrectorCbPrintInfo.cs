/*
 * Keeps the owner fields of print-info records (CbPrintInfos) matched to their owner, which may be
 * an IDepartment, ICitizen, IContact or IOrganizCl. The kind pass sets OwnerKind, IsnOwner when
 * the owner key is positive, and the Owner reference, but only for records where the owner or the
 * record itself shows changes. The key pass runs only for owners in a state IsAddOrUpdate accepts
 * and fills IsnOwner wherever it is missing or non-positive. Both passes resolve the owner's key
 * property name and kind value from the same static map.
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
    public class PolymorphicCorrectorCbPrintInfo : IPolymorphicCorrector
    {
        /// <summary>
        /// IDepartment and IOrganizCl both read their key from IsnNode, so the kind value is what
        /// tells the two owner types apart on a print-info record.
        /// </summary>
        private static readonly Dictionary<Type, (string IkKey, long OwnerKind)> _cbPrintInfoKeys = new()
        {
            [typeof(IDepartment)] = ("IsnNode", 104),
            [typeof(ICitizen)] = ("IsnCitizen", 109),
            [typeof(IContact)] = ("IsnContact", 630),
            [typeof(IOrganizCl)] = ("IsnNode", 106)
        };

        public Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
        {
            // Returns early for an owner in any state other than one IsAddOrUpdate accepts or
            // Unchanged, and for an owner type absent from the map; an Unchanged owner still gets
            // its changed records fixed.
            if (!entry.State.IsAddOrUpdate() && entry.State != EntityState.Unchanged || !_cbPrintInfoKeys.ContainsKey(entry.Entity.GetDataContextMainInterface()))
            {
                return Task.CompletedTask;
            }

            var entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();
            var (ikKey, ownerKindValue) = _cbPrintInfoKeys[mainInterface];
            // GetValueOrDefault turns a null key into 0, which the id > 0 check treats like a key
            // not yet assigned.
            var id = ((long?)entity[ikKey]).GetValueOrDefault();

            foreach (ICbPrintInfo cbPrintInfo in (IEnumerable<ICbPrintInfo>)entity["CbPrintInfos"])
            {
                //если сам владелец был дописан|модифицирован или сама запись стала тоже другой - выполняем фикс
                if (!entry.State.HasAnyChange() && !dataContextHelper.DataContext.Entry(cbPrintInfo).State.HasAnyChange())
                {
                    continue;
                }

                // The property here is OwnerKind, while the address and tag records use KindOwner.
                cbPrintInfo.OwnerKind = ownerKindValue;
                if (id > 0)
                {
                    // The key is read again as a nullable, so the value written is the same one id
                    // was taken from.
                    cbPrintInfo.IsnOwner = (long?)entity[ikKey];
                }

                cbPrintInfo.Owner = entity;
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

            // An owner type without a map entry has no print-info collection to fix, so it is
            // skipped.
            if (!_cbPrintInfoKeys.TryGetValue(mainInterface, out var value))
            {
                return Task.CompletedTask;
            }

            var (ikKey, _) = value;

            //обновим поля свзанные с владельцем для наборов действующих в рамках тек транзакции
            var cbPrintInfos = (IEnumerable<ICbPrintInfo>)entity["CbPrintInfos"];
            if (cbPrintInfos.NullableAny())
            {
                foreach (var cbPrintInfo in cbPrintInfos)
                {
                    // A record already holding a positive owner key keeps it; for example IsnOwner
                    // 5 stays 5 even if the owner's key is now 9.
                    if (cbPrintInfo.IsnOwner is null or <= 0)
                    {
                        // .Value throws if the owner key is still null, so this step expects the
                        // owner's key to be assigned by the time it runs.
                        cbPrintInfo.IsnOwner = ((long?)entity[ikKey]).Value;
                    }
                }
            }

            return Task.CompletedTask;
        }
    }
}

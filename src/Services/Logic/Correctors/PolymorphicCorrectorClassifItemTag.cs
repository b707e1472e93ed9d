/*
 * Aligns the owner fields of classifier item tags (ClassifItemTags) with their owner, for owners
 * whose main interface is IOrganizCl, ICitizen, IRubricCl or IDepartment. FixPolymorphicKindAsync
 * visits every tag of a mapped owner and, when either the owner or that tag has changes, sets
 * KindOwner, the Owner reference and, if the owner key is positive, IsnOwner.
 * FixPolymorphicKeyAsync handles owners in a state IsAddOrUpdate accepts and only fills IsnOwner
 * on tags whose key is null or not positive. The static map supplies the key property name and
 * kind value for both methods.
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
    public class PolymorphicCorrectorClassifItemTag : IPolymorphicCorrector
    {
        /// <summary>
        /// Three of the four owner types read their key from IsnNode; only the kind value differs
        /// between them, for example 107 for IRubricCl and 104 for IDepartment.
        /// </summary>
        private static readonly Dictionary<Type, (string IkKey, long OwnerKind)> _classIfItemTagsKeys = new()
        {
            [typeof(IOrganizCl)] = ("IsnNode", 106),
            [typeof(ICitizen)] = ("IsnCitizen", 109),
            [typeof(IRubricCl)] = ("IsnNode", 107),
            [typeof(IDepartment)] = ("IsnNode", 104)
        };

        /// <inheritdoc />
        public Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
        {
            // Owners outside the map, or in a state that is neither accepted by IsAddOrUpdate nor
            // Unchanged, leave their tags as they are.
            if (!entry.State.IsAddOrUpdate() && entry.State != EntityState.Unchanged || !_classIfItemTagsKeys.ContainsKey(entry.Entity.GetDataContextMainInterface()))
            {
                return Task.CompletedTask;
            }

            var entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();
            var (ikKey, ownerKindValue) = _classIfItemTagsKeys[mainInterface];
            // A null owner key yields 0 here and blocks the IsnOwner assignment below.
            var id = ((long?)entity[ikKey]).GetValueOrDefault();

            foreach (IClassifItemTag classifItemTag in (IEnumerable<IClassifItemTag>)entity["ClassifItemTags"])
            {
                //если сам владелец был дописан|модифицирован или сам тег стал тоже другим - выполняем фикс
                if (!entry.State.HasAnyChange() && !dataContextHelper.DataContext.Entry(classifItemTag).State.HasAnyChange())
                {
                    // Skipped only when neither the owner entry nor the tag's own entry reports a
                    // change, so unchanged tags of an unchanged owner are never rewritten.
                    continue;
                }

                classifItemTag.KindOwner = ownerKindValue;
                if (id > 0)
                {
                    // Assigned only for a positive key, so a tag's existing IsnOwner survives
                    // while the owner has no key yet.
                    classifItemTag.IsnOwner = (long?)entity[ikKey];
                }
                // The Owner reference is set even without a key, linking the tag to the owner
                // object itself.
                classifItemTag.Owner = entity;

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

            // Tags are fixed only for owner types present in the map.
            if (!_classIfItemTagsKeys.TryGetValue(mainInterface, out var value))
            {
                return Task.CompletedTask;
            }

            var (ikKey, _) = value;

            var classifItemTags = (IEnumerable<IClassifItemTag>)entity["ClassifItemTags"];
            if (classifItemTags.NullableAny())
            {
                foreach (var classifItemTag in classifItemTags)
                {
                    // null or <= 0 treats both an unset key and a zero or negative placeholder as
                    // missing: a tag at -1 with the owner's IsnCitizen at 8 becomes 8.
                    if (classifItemTag.IsnOwner is null or <= 0)
                    {
                        // .Value requires the owner key to be non-null here, otherwise it throws
                        // InvalidOperationException.
                        classifItemTag.IsnOwner = ((long?)entity[ikKey]).Value;
                    }
                }
            }

            return Task.CompletedTask;
        }
    }
}

/*
 * Keeps ref-file rows consistent with the owner entity whose "RefFiles" collection holds them,
 * during Entity Framework change tracking. The constructor merges descriptors into one lookup
 * keyed by the owner's main interface type; the lookup supplies the key names, type code, kind
 * callback and parent extractor used by both Fix methods. FixRefFileTypeName turns a ref file's
 * type name into its numeric type code. FixPolymorphicKindAsync sets the type, keys, kind and
 * owner references on each ref file. FixPolymorphicKeyAsync copies only the keys and kind again.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Correctors;

public class PolymorphicCorrectorRefFile : IPolymorphicCorrector
{
    /// <summary>
    /// Maps each owner type to exactly one descriptor; the constructor fills it and it is only read
    /// afterwards.
    /// </summary>
    private readonly Dictionary<Type, RefFilePolymorphicCorrectorInfo> _refFileKeysAndTypes = [];

    public PolymorphicCorrectorRefFile(IEnumerable<IRefFileLogicDescriptor> refFileKeysAndTypes)
    {
        foreach (IRefFileLogicDescriptor item in refFileKeysAndTypes)
        {
            foreach (KeyValuePair<Type, RefFilePolymorphicCorrectorInfo> keyValuePair in item.Info)
            {
                // A type that appears in two descriptors makes construction throw rather than
                // letting one descriptor silently replace the other.
                if (_refFileKeysAndTypes.ContainsKey(keyValuePair.Key))
                {
                    throw new InvalidOperationException($"The type {keyValuePair.Key.Name} already registered in IRefFileKeysAndTypes.");
                }

                _refFileKeysAndTypes.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }

    public static void FixRefFileTypeName(EntityEntry entry, RefFileTypeMap map)
    {
        // Only newly added IRefFile entities are resolved; modified or unchanged ref files keep
        // their stored type code.
        if (entry.State != EntityState.Added || entry.Entity is not IRefFile refFile)
        {
            return;
        }

        // A null or empty name leaves RefFileType as it is, while a name that is not in the map
        // throws.
        if (!string.IsNullOrEmpty(refFile.RefFileTypeName))
        {
            if (!map.Map.TryGetValue(refFile.RefFileTypeName, out long typeValue))
            {
                throw new InvalidOperationException($"The value {refFile.RefFileTypeName} not found in RefFileTypeMap.");
            }

            refFile.RefFileType = typeValue;
        }
    }

    public async Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
    {
        // Owners that are not in the Unchanged state and that IsAddOrUpdate rejects are skipped.
        if (!entry.State.IsAddOrUpdate() && entry.State != EntityState.Unchanged)
        {
            return;
        }

        if (_refFileKeysAndTypes.ContainsKey(entry.Entity.GetDataContextMainInterface()))
        {
            IKeyedEntity entity = (IKeyedEntity)entry.Entity;
            Type storeType = entity.GetDataContextMainInterface();
            RefFilePolymorphicCorrectorInfo descriptor = _refFileKeysAndTypes[storeType];
            // A null key value becomes 0, which below means the item's IsnObject is left
            // unchanged.
            long isnObject = ((long?)entity[descriptor.Key]).GetValueOrDefault();
            long isnRefDoc = 0;
            if (descriptor.IsnRefDocKey != null)
            {
                isnRefDoc = ((long?)entity[descriptor.IsnRefDocKey]).GetValueOrDefault();
            }

            foreach (IRefFile item in (IEnumerable<IRefFile>)entity["RefFiles"])
            {
                EntityEntry entityEntry = dataContextHelper.DataContext.Entry(item);
                // An item that already holds a different, non-null type and whose type was just
                // changed, or that is added, deleted or detached, belongs to another kind of
                // owner; only its owner references are cleared.
                if (item.RefFileType != null && item.RefFileType != descriptor.Type && ((entityEntry.Property("RefFileType")).IsModified || entityEntry.State == EntityState.Added || entityEntry.State == EntityState.Deleted || entityEntry.State == EntityState.Detached))
                {
                    item.Owner = null;
                    item.MainOwner = null;
                    continue;
                }

                // Items are rewritten only when the item or its owner has a change, as
                // HasAnyChange reports it.
                if (!entityEntry.State.HasAnyChange() && !entry.State.HasAnyChange())
                {
                    continue;
                }

                // An unchanged item that is about to receive a new type is marked Modified first,
                // so that the change tracker writes the new type.
                if (entityEntry.State == EntityState.Unchanged)
                {
                    if (item.RefFileType != descriptor.Type)
                    {
                        entityEntry.State = EntityState.Modified;
                    }
                }

                item.RefFileType = descriptor.Type;
                long docKind;
                if (descriptor.KindDoc != null)
                {
                    docKind = descriptor.KindDoc(entity);
                    // A kind of 0 or below keeps the item's current KindDoc.
                    if (docKind > 0)
                    {
                        item.KindDoc = docKind;
                    }
                }

                if (isnObject > 0)
                {
                    item.IsnObject = isnObject;
                }

                // ITempRc owners always write IsnRefDoc, even 0; other owners write it only when
                // it is positive.
                if (isnRefDoc > 0 || entity is ITempRc)
                {
                    item.IsnRefDoc = isnRefDoc;
                }

                item.Owner = entity;

                // With an extractor, MainOwner is the parent that the extractor returns; without
                // one, it is the owner itself.
                if (_refFileKeysAndTypes[storeType].ParentObjectExtractor != null)
                {
                    IKeyedEntity parent = await _refFileKeysAndTypes[storeType]
                        .ParentObjectExtractor(dataContextHelper, entity, cancellationToken);
                    
                    item.MainOwner = parent;
                }
                else
                {
                    item.MainOwner = entity;
                }
            }
        }
    }

    public Task FixPolymorphicKeyAsync(EntityEntry entry, CancellationToken cancellationToken = default)
    {
        if (entry == null)
        {
            return Task.CompletedTask;
        }

        // Unlike FixPolymorphicKindAsync, this also skips owners in the Unchanged state.
        if (!entry.State.IsAddOrUpdate())
        {
            return Task.CompletedTask;
        }

        IKeyedEntity entity = (IKeyedEntity)entry.Entity;
        Type storeType = entity.GetDataContextMainInterface();
        if (!_refFileKeysAndTypes.TryGetValue(storeType, out var descriptor))
        {
            return Task.CompletedTask;
        }

        var refFiles = (IEnumerable<IRefFile>)entity["RefFiles"];
        if (refFiles.NullableAny())
        {
            foreach (IRefFile item in refFiles)
            {
                // The key is written even when it is 0, so a null owner key overwrites the item's
                // IsnObject with 0.
                item.IsnObject = ((long?)entity[descriptor.Key]).GetValueOrDefault();
                if (descriptor.IsnRefDocKey != null)
                {
                    item.IsnRefDoc = ((long?)entity[descriptor.IsnRefDocKey]).GetValueOrDefault();
                }

                if (descriptor.KindDoc != null)
                {
                    long docKind = descriptor.KindDoc(entity);
                    if (docKind > 0)
                    {
                        item.KindDoc = docKind;
                    }
                }
            }
        }

        return Task.CompletedTask;
    }
}

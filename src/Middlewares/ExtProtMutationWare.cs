/*
 * Mutation middleware that records changed entities in the external protocol. Before the rest of
 * the pipeline runs, it snapshots every tracked entity that has a pending change, together with
 * its state. After the pipeline finishes or throws, it writes one protocol entry per snapshot,
 * with the exception message on failure, and then flushes. Because the snapshot is taken before
 * next runs, the recorded states are the ones pending at entry.
 */
using Briraria.Delo.Abstractions.ExtProt;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class ExtProtMutationWare : IMiddleware<MutationContext>
    {
        // Список записей, добавляемых в протоколирование.
        // IsDelDue/IsClassifName заполняется только для записей с состоянием Update
        // и, соответсвенно, отражают, удаляется ли карточка и указан ли КлассифФункция объекта.
        private readonly List<(IKeyedEntity Entity, EntityState EntityState, bool? IsDelDue, bool IsClassifName)> _items
            = new List<(IKeyedEntity Entity, EntityState EntityState, bool? IsDelDue, bool IsClassifName)>();
        /// <summary>
        /// _items is filled in NeedWriteToExtProt before the pipeline runs and is read in
        /// WriteToExtProt afterwards.
        /// </summary>
        private readonly ExtProtHelperService _extProtHelper;
        private readonly ExtProtMap _extProtMap;

        public ExtProtMutationWare(ExtProtHelperService extProtHelper, ExtProtMap extProtMap)
        {
            _extProtHelper = extProtHelper;
            _extProtMap = extProtMap;
        }

        // Определяет, нужно ли логировать сохраняемые сущности.
        // Возвращает true, если нужно логировать сохраняемые сущности.
        private bool NeedWriteToExtProt(MutationContext context)
        {
            // A split head-logic pass skips protocol logging, and so does any operation kind other
            // than Mutation. In both cases _items stays empty.
            if (context.TryGetValue<CustomArgumentPassFromHeadLogic>(out var customArgumentPassFromHeadLogic)
                && customArgumentPassFromHeadLogic.SplitLogic)
            {
                return false;
            }

            ExtProtOperationType extProtOperationType = context.GetDeloContext().ExtProtOperationType;

            if (extProtOperationType != ExtProtOperationType.Mutation)
            {
                return false;
            }

            // Each entry that passes HasAnyChange becomes one item. Every such entity must
            // implement IKeyedEntity, because the cast in the Add call throws otherwise.
            foreach (var entry in context.Db.ChangeTracker.Entries().Where(e => e.State.HasAnyChange()))
            {
                bool? isDel = null;
                var isClassifName = false;
                // Only Modified IUserCl entities get flags. isDel is set only when Deleted
                // changed: true when it became 1, false otherwise. isClassifName is true only when
                // ClassifName changed to null or empty. Example: Deleted changed from 0 to 1 gives
                // isDel true, while an Added entity keeps null and false.
                if (entry.Entity is IUserCl userCl)
                {
                    if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(userCl.Deleted)))
                    {
                        isDel = userCl.Deleted == 1;
                    }
                    if (entry.State == EntityState.Modified &&
                        entry.AnyFieldsChanged(nameof(userCl.ClassifName)) &&
                        string.IsNullOrEmpty(userCl.ClassifName))
                    {
                        isClassifName = true;
                    }
                }

                _items.Add(((IKeyedEntity)entry.Entity, entry.State, isDel, isClassifName));
            }

            return true;
        }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            // On failure the error message is written and the exception is rethrown unchanged. On
            // success a null message is written.
            var isWriteToExtProt = NeedWriteToExtProt(context);
            try
            {
                await next.Invoke(context);
            }
            catch (Exception e)
            {
                if (isWriteToExtProt)
                {
                    await WriteToExtProt(e.Message, context.CancellationToken);
                }
                throw;
            }

            if (isWriteToExtProt)
            {
                await WriteToExtProt(null, context.CancellationToken);
            }
        }

        private async Task WriteToExtProt(string exMessage, CancellationToken cancellationToken = default)
        {
            // Items are written in ascending order of the weight that ExtProtOrderBy gives their
            // main data-context interface, and unmapped interfaces get 1000. Example: weights 5
            // and unmapped give the order 5, then 1000. OrderBy is stable, so equal weights keep
            // snapshot order.
            foreach (var item in _items
                         .OrderBy(p =>
                             _extProtMap.ExtProtOrderBy.ContainsKey(p.Entity.GetDataContextMainInterface())
                                 ? _extProtMap.ExtProtOrderBy[p.Entity.GetDataContextMainInterface()]
                                 : 1000))
            {
                var (entity, entityState, isDelDue, isClassifName) = item;
                await _extProtHelper.WriteAsync(entity,
                    ExtProtHelperService.GetOperTypeByEntityState(entityState), exMessage,
                    isDelDue, isClassifName,
                    cancellationToken);
            }
            // Flush runs once, after all items are written, on both the success and the failure
            // path.
            _extProtHelper.Flush();
        }
    }
}

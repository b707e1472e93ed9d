/*
 * Runs the per-entity mutation logic around the rest of a mutation pipeline. InvokeAsync rejects
 * callers without a user, checks the licence and prepares the shared data-context helper and a
 * fresh logic-state dictionary. It then calls ApplyAsync before the next middleware and
 * ApplyReverseAsync after it. ApplyAsync corrects every tracked entry, keeps the entries that
 * changed or that the factory still wants processed, orders them and runs aspect and mutation
 * logic on each. The created logics are kept in a list so that their after-phases and reverse
 * phases run later in the same order, and ApplyReverseAsync ends by flushing the ProtWrite and
 * event writers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Event;
using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Delo.Platform.Storage.Services.Logic.Correctors;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.License;
using Briraria.Platform.AppCache.Model;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Мидлварь выполнения логики изменений объектов
    /// </summary>
    internal class MutationLogicWare : IMiddleware<MutationContext>
    {
        /// <summary>
        /// Filled by ApplyAsync in processing order; the after-pass in ApplyAsync and the reverse
        /// pass in ApplyReverseAsync both walk it in that creation order.
        /// </summary>
        private readonly List<BaseMutationLogic> _mutationLogicList = new();
        private readonly MutationLogicFactory _factory;
        private readonly DataContextHelperService _dataContextHelperService;
        private readonly MutationLogicOrderMap _orderMap;
        private readonly LicenseQueryChecker _licenseQueryChecker;
        private readonly IEnumerable<IPolymorphicCorrector> _polymorphicCorrectors;
        private readonly RefFileTypeMap _refFileTypeMap;
        private readonly DbLockHelperService _dbLockHelperService;
        private readonly ProtWrite _protWrite;
        private readonly EvntQueueItemWriter _eventWrite;
        private readonly SequenceMapRules _rules;

        /// <summary>
        /// Each flag is set when its writer was already frozen on entry to ApplyReverseAsync; this
        /// middleware then neither freezes nor unfreezes that writer and leaves the freeze to
        /// whoever set it.
        /// </summary>
        private bool _freezeProtFlush;
        private bool _freezeEventFlush;
        
        public MutationLogicWare(MutationLogicFactory factory, DataContextHelperService dataContextHelperService,
            MutationLogicOrderMap orderMap, LicenseQueryChecker licenseQueryChecker, IEnumerable<IPolymorphicCorrector> polymorphicCorrectors,
            RefFileTypeMap refFileTypeMap, DbLockHelperService dbLockHelperService, ProtWrite protWrite, EvntQueueItemWriter eventWrite, SequenceMapRules rules)
        {
            _factory = factory;
            _dataContextHelperService = dataContextHelperService;
            _orderMap = orderMap;
            _licenseQueryChecker = licenseQueryChecker;
            _polymorphicCorrectors = polymorphicCorrectors;
            _refFileTypeMap = refFileTypeMap;
            _dbLockHelperService = dbLockHelperService;
            _protWrite = protWrite;
            _eventWrite = eventWrite;
            _rules = rules;
        }

        /// <summary>
        /// Secondary sort key. The key column comes from SequenceMapRules.NotPkTypes, or else from
        /// the model's primary key, but only when the type has exactly one. Any other case, a value
        /// that is not a long, or an id above -10000 yields 0. Only ids at or below -10000 keep
        /// their own value, so -10002 sorts before -10001, and both sort before every entry keyed
        /// 0.
        /// </summary>
        private long GetSeqOrder(EntityEntry entry, DbModel model)
        {
            IKeyedEntity entity = (IKeyedEntity) entry.Entity;
            Type type = entity.GetMainInterface();
            string name;
            if (_rules.NotPkTypes.TryGetValue(type, out var pkName))
            {
                name = pkName;
            }
            else
            {
                if (!model.TryGetPrimaryKeys(type, out var pKeys) || pKeys.Count != 1)
                    return 0;
                name = pKeys[0];
            }

            long id;
            if (entity[name] is long value)
            {
                id = value;
            }
            else
            {
                return 0;
            }

            if (id > -10000L)
            {
                return 0;
            }

            return id;
        }

        /// <summary>
        /// The forward logic runs before the rest of the pipeline, and the reverse phase runs only
        /// after it returns; if any step throws, the steps after it do not run.
        /// </summary>
        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            User user = context.GetDeloContext()?.User;
            if (user == null)
            {
                // A missing DeloContext and a missing user both end here.
                throw ErrorHelper.CommonBusinessError<UnauthenticatedException>("UNAUTHORIZED_ACCESS");
            }

            await _licenseQueryChecker.CheckMutationAsync(user, context);

            // This custom argument turns off mandatory-rule validation for the whole mutation by
            // setting the flag on the shared DeloContext.
            if (context.ContainsKey<CustomArgumentNoValidateMandatoryRules>())
            {
                context.GetDeloContext().ValidateMandatoryRules = false;
            }

            // The helper cache is cleared before Init so that nothing is carried over from an
            // earlier mutation into this context; a save nested in a logic gives the helper back to
            // the operation that made it when it ends.
            var outerContext = _dataContextHelperService.Context;
            _dataContextHelperService.ClearCache();
            _dataContextHelperService.Init(context);
            // The dictionary is keyed by entity name and key and is new for each mutation, so
            // logic state left on the DeloContext by an earlier mutation is not seen.
            context.GetDeloContext().LogicStateValues =
                new Dictionary<(string entityName, object entityKey), LogicState>();
            
            await ApplyAsync(context);
            await next(context);
            await ApplyReverseAsync(context);
            if (outerContext != null)
                _dataContextHelperService.Init(outerContext);
        }
        
        public async Task ApplyAsync(MutationContext context)
        {
            List<EntityEntry> entries = new List<EntityEntry>();
            // The tracker entries are copied into a list, so entries that logics add to the
            // tracker below are not part of this pass.
            List<EntityEntry> localEntries = context.Db.ChangeTracker.Entries().ToList();
            foreach (var entry in localEntries)
            {
                // The corrections run for every entry before any filtering, so the change check
                // and the order map see corrected values.
                PolymorphicCorrectorRefFile.FixRefFileTypeName(entry, _refFileTypeMap);
                
                foreach (var polymorphicCorrector in _polymorphicCorrectors)
                {
                    await polymorphicCorrector.FixPolymorphicKindAsync(entry, _dataContextHelperService, context.CancellationToken);
                }
            }

            foreach (var entry in localEntries)
            {
                // An entry with any change is always processed; for an unchanged entry the factory
                // decides.
                bool needAdd = entry.State.HasAnyChange();
                if (!needAdd)
                {
                    needAdd = await _factory.NeedLogicProcessingAsync(entry, context);
                }
                if (needAdd)
                {
                    entries.Add(entry);
                }
            }
            
            var model = await _dataContextHelperService.GetDbModelAsync(context.CancellationToken);
            // The main order comes from MutationLogicOrderMap, which also receives the full list
            // of chosen entries. Ties are broken by GetSeqOrder, and because OrderBy is stable,
            // remaining ties keep their tracker order.
            foreach (var entry in entries.OrderBy(p => _orderMap.GetOrder(p, context.Db, entries)).ThenBy(p => GetSeqOrder(p, model)))
            {
                // State is read when the entry's turn comes, so an entry detached by logic for an
                // earlier entry is skipped and gets no lock or logic.
                if (entry.State == EntityState.Detached)
                    continue;

                // The lock is taken before any logic runs for this entry.
                await _dbLockHelperService.GetAsync(entry, context.CancellationToken);
                var mutationLogic = await _factory.CreateLogicAsync(context, entry);
                _mutationLogicList.Add(mutationLogic);

                try
                {
                    // For each entry the order is: the first aspects, the logic itself, the other
                    // aspects, then the logic's per-entry after-step.
                    foreach (var aspect in _factory.GetAspectLogicsFirst(entry))
                    {
                        await aspect.ApplyLogicAsync(entry, context);
                    }

                    await mutationLogic.ApplyLogicAsync(entry, context.CancellationToken);

                    foreach (var aspect in _factory.GetAspectLogics(entry))
                    {
                        await aspect.ApplyLogicAsync(entry, context);
                    }

                    await mutationLogic.ApplyLogicAfterAsync(entry, context.CancellationToken);
                }
                catch (Exception e)
                {
                    // The failing entry's type name and state are attached to the exception's
                    // Data; the bare throw keeps the original stack trace.
                    e.Data["TypeName"] = entry.Entity.GetType().Name;
                    e.Data["ObjectState"] = entry.State;
                    throw;
                }
            }

            // Only after every entry is done does each logic's context-wide after-step run,
            // followed by the after-straight calls of the aspects from GetReverseFirstAspectLogics
            // and then GetReverseAspectLogics.
            foreach (var mutationLogic in _mutationLogicList)
            {
                await mutationLogic.ApplyLogicAfterAsync(context.CancellationToken);
            }
            
            foreach (var aspect in _factory.GetReverseFirstAspectLogics())
            {
                await aspect.ApplyLogicAfterStraightAsync(context);
            }

            foreach (var aspect in _factory.GetReverseAspectLogics())
            {
                await aspect.ApplyLogicAfterStraightAsync(context);
            }
        }

        public async Task ApplyReverseAsync(MutationContext context)
        {
            // A writer that was not frozen already is frozen here for the duration of the reverse
            // phase.
            if (_protWrite.FreezeProtFlush)
                _freezeProtFlush = true;
            
            if (!_freezeProtFlush)
                _protWrite.FreezeProtFlush = true;
            
            if (_eventWrite.FreezeFlush)
                _freezeEventFlush = true;
            
            if (!_freezeEventFlush)
                _eventWrite.FreezeFlush = true;
            
            // The reverse order is: the aspects from GetReverseFirstAspectLogics, each logic in
            // creation order, then the aspects from GetReverseAspectLogics.
            foreach (var aspect in _factory.GetReverseFirstAspectLogics())
            {
                await aspect.ApplyLogicReverseAsync(context);
            }
            
            foreach (var mutationLogic in _mutationLogicList)
            {
                await mutationLogic.ApplyLogicReverseAsync(context.CancellationToken);
            }
            
            foreach (var aspect in _factory.GetReverseAspectLogics())
            {
                await aspect.ApplyLogicReverseAsync(context);
            }

            // Unfreezing comes before the two FlushAsync calls. A writer that was already frozen
            // before this method is still frozen when FlushAsync is called.
            if (!_freezeProtFlush)
                _protWrite.FreezeProtFlush = false;
            
            if (!_freezeEventFlush)
                _eventWrite.FreezeFlush = false;
            
            await _protWrite.FlushAsync(context);
            await _eventWrite.FlushAsync(context);
        }
    }
}

/*
 * For a tracked entity, finds the main entity it belongs to through the rules in DbLockTypesMap
 * and takes a database lock named after that entity's main interface and key values. Each lock key
 * taken is remembered for the lifetime of this service instance, so entities sharing one main
 * entity request the lock only once. Entities with no rule, no resolvable main type or main
 * entity, or whose main entity is in the Added state are skipped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Сервис установки DbLock (взаимоблокировки на уровне БД, в том числе и между разными процессами) для основных сутностей
    /// </summary>
    public class DbLockHelperService
    {
        private readonly DataContextHelperService _dataContextHelper;
        private readonly IDataContext _dataContext;
        private readonly DbLockTypesMap _accessor;

        public DbLockHelperService(
            DbLockTypesMap accessor,
            DataContextHelperService dataContextHelper,
            IDataContext dataContext)
        {
            _dataContextHelper = dataContextHelper;
            _dataContext = dataContext;
            _accessor = accessor;
        }

        /// <summary>
        /// Lock keys already taken by this instance; a lookup scans the list.
        /// </summary>
        private readonly List<string> _addedKeys = new();
        public async Task GetAsync(EntityEntry entry,
            System.Threading.CancellationToken cancellationToken = default)
        {
            IKeyedEntity entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();

            if (!_accessor.Rules.TryGetValue(mainInterface, out DbLockRules? rule))
            {
                return;
            }

            // A fixed MainType takes precedence; otherwise the rule's accessor computes it from
            // the entity, and a null result ends the call.
            var mainType = rule.MainType ?? await rule.MainTypeAccessor(_dataContextHelper, entity, cancellationToken);

            if (mainType == null)
            {
                return;
            }

            var mainTypeEntity = mainType == mainInterface
                ? entity
                : await rule.MainEntityAccessor(_dataContextHelper, entity, cancellationToken);

            if (mainTypeEntity == null)
            {
                return;
            }

            // A main entity in the Added state is skipped, so no lock is requested for it.
            if (_dataContext.Entry(mainTypeEntity).State == EntityState.Added)
            {
                return;
            }
            
            // Example: main interface full name N.IDoc with key values 5 and 7 gives
            // Briraria.Delo.DbLock.N.IDoc.5-7.
            var key = $"Briraria.Delo.DbLock.{mainTypeEntity.GetDataContextMainInterface().FullName}.{string.Join('-', mainTypeEntity.KeyValues)}";
            if (_addedKeys.Contains(key))
            {
                return;
            }
            // The key is recorded only after GetAsync returns, so a failed lock attempt is not
            // remembered and a later call tries again.
            await DbLock.GetAsync(_dataContext.Database, key, cancellationToken, 10);
            _addedKeys.Add(key);
        }
    }
}

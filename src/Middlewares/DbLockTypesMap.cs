/*
 * Merges the lock rules of every injected IDbLockTypes source into one dictionary keyed by entity
 * type, exposed read-only through Rules.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class DbLockTypesMap
    {
        private readonly Dictionary<Type, DbLockRules> _rules = new Dictionary<Type, DbLockRules>();
        public IReadOnlyDictionary<Type, DbLockRules> Rules => _rules;

        public DbLockTypesMap(IEnumerable<IDbLockTypes> dbLockTypes)
        {
            foreach (var dbLockType in dbLockTypes)
            {
                foreach (var rule in dbLockType.Rules)
                {
                    // Dictionary.Add throws ArgumentException when two sources register the same
                    // type, so each type may appear once overall.
                    _rules.Add(rule.Key, rule.Value);
                }
            }
        }
    }
}

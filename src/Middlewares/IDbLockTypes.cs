/*
 * Supplies a dictionary from entity type to its DbLockRules.
 */
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public interface IDbLockTypes
    {
        Dictionary<Type, DbLockRules> Rules { get; }
    }
}

/*
 * Reads and writes three caches held on a DeloContext. Logic states and rights results are keyed
 * by a (key, object) pair, and keyed entities by a string. The setters either add a new entry or
 * overwrite an existing one, so the last value written wins.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Platform.Storage;

using System.Diagnostics.CodeAnalysis;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class DeloContextExtensions
    {
        /// <summary>
        /// A miss stores NotPassed for the pair before returning it, so the first read already
        /// creates the entry, and later reads return that state until SetLogicState changes it.
        /// </summary>
        public static LogicState GetLogicState(this DeloContext context, string key, object obj)
        {
            if (!context.LogicStateValues.TryGetValue((key, obj), out var val))
            {
                context.LogicStateValues.Add((key, obj), LogicState.NotPassed);
                return LogicState.NotPassed;
            }

            return val;
        }

        public static void SetLogicState(this DeloContext context, string key, object obj, LogicState value)
        {
            if (!context.LogicStateValues.ContainsKey((key, obj)))
            {
                context.LogicStateValues.Add((key, obj), value);
                return;
            }

            context.LogicStateValues[(key, obj)] = value;
        }

        public static bool TryGetRightsCache(this DeloContext context, string key, object obj, out bool value)
        {
            // Returns false with value set to false on a miss, so the return flag, not the value,
            // shows whether an entry exists.
            return context.RightsCache.TryGetValue((key, obj), out value);
        }

        public static bool? GetRightsCache(this DeloContext context, string key, object obj)
        {
            // A miss is returned as null rather than false, so a cached false stays distinct from
            // an absent entry.
            return context.RightsCache.TryGetValue((key, obj), out var val)
                ? val
                : null;
        }

        public static void SetRightsCache(this DeloContext context, string key, object obj, bool value)
        {
            if (!context.RightsCache.ContainsKey((key, obj)))
            {
                context.RightsCache.Add((key, obj), value);
                return;
            }

            context.RightsCache[(key, obj)] = value;
        }

        public static bool TryGetEntitiesCache(this DeloContext context, string key, [NotNullWhen(true)] out IKeyedEntity? value)
        {
            // The NotNullWhen attribute lets callers use value without a null check once the call
            // returns true.
            return context.EntitiesCache.TryGetValue(key, out value);
        }

        public static void SetEntitiesCache(this DeloContext context, string key, IKeyedEntity value)
        {
            if (!context.EntitiesCache.ContainsKey(key))
            {
                context.EntitiesCache.Add(key, value);
                return;
            }

            context.EntitiesCache[key] = value;
        }
    }
}

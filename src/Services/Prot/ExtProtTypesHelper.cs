/*
 * Pairs DataContextHelperService extension lookups with ExtProtDoubleType wrappers.
 */
using Briraria.Delo.Platform.Storage.Extensions;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    public static class ExtProtTypesHelper
    {
        /// <summary>
        /// Each call builds a new wrapper that passes the entity and token through unchanged.
        /// </summary>
        public static ExtProtDoubleType ExtProtPrjRcResult() => new(async (dch, t, ct) => await dch.ExtProtPrjRcInfo(t, ct));

        public static ExtProtDoubleType ExtProtDocRcResult() => new(async (dch, t, ct) => await dch.ExtProtDocRcInfo(t, ct));
    }
}

/*
 * Wraps an asynchronous delegate behind IExtProtType that resolves a user identifier and two
 * display-name forms for an IKeyedEntity. Besides the cancellation token, it takes a nullable flag
 * and a non-nullable flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    /// <summary>
    /// The identifier and both names are nullable, so a lookup can end without a user.
    /// </summary>
    internal class ExtProtUserClType : IExtProtType
    {
        /// <summary>
        /// Функция
        /// </summary>
        public ExtProtUserClType(Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, bool?, bool, CancellationToken, Task<(long? UserClId, string? UserClFirstInitSurname, string? UserClCustomName)>> func) => Func = func;
        /// <summary>
        /// Функция
        /// </summary>
        public Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, bool?, bool, CancellationToken, Task<(long? UserClId, string? UserClFirstInitSurname, string? UserClCustomName)>> Func { get; }
    }
}

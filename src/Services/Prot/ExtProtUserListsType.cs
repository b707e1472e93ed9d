/*
 * Wraps an asynchronous delegate behind IExtProtType that takes an IKeyedEntity and an
 * ExtProtOperation. It returns a file identifier together with an optional user list identifier,
 * CntrtRcId, list type code and list name.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    /// <summary>
    /// FileId is non-nullable while every list field is nullable, so a file can be reported with no
    /// list data.
    /// </summary>
    internal class ExtProtUserListsType : IExtProtType
    {
        /// <summary>
        /// Функция
        /// </summary>
        public ExtProtUserListsType(Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, Briraria.Delo.Abstractions.ExtProt.ExtProtOperation, CancellationToken, Task<(long FileId, long? UserListId, long? CntrtRcId, string? UserListTypeCode, string? UserListName)>> func) => Func = func;
        /// <summary>
        /// Функция
        /// </summary>
        public Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, Briraria.Delo.Abstractions.ExtProt.ExtProtOperation, CancellationToken, Task<(long FileId, long? UserListId, long? CntrtRcId, string? UserListTypeCode, string? UserListName)>> Func { get; }
    }
}

/*
 * Holds an asynchronous delegate that takes an IKeyedEntity and an ExtProtOperation. It returns
 * the referenced file, the document and version identifiers, and a nested tuple of link details
 * that includes whether the link is deleted.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    /// <summary>
    /// The whole result tuple is nullable, so the lookup can finish with null instead of a value,
    /// and callers must check for it before reading any field.
    /// </summary>
    internal class ExtProtRefFileType : IExtProtType
    {
        /// <summary>
        /// Функция
        /// </summary>
        public ExtProtRefFileType(Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, Briraria.Delo.Abstractions.ExtProt.ExtProtOperation, CancellationToken, Task<(long FileId, long? VersionId, string? FileName, string? DocUid, long DocRcId, long? DocVersionRcId, string? PrjDocNumber, (long? CntrtRcId, long? DocLinkRcId, string? DocLinkUid, bool DocLinkDeleted) DocLinkInfo)?>> func) => Func = func;
        /// <summary>
        /// Функция
        /// </summary>
        public Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, Briraria.Delo.Abstractions.ExtProt.ExtProtOperation, CancellationToken, Task<(long FileId, long? VersionId, string? FileName, string? DocUid, long DocRcId, long? DocVersionRcId, string? PrjDocNumber, (long? CntrtRcId, long? DocLinkRcId, string? DocLinkUid, bool DocLinkDeleted) DocLinkInfo)?>> Func { get; }
    }
}

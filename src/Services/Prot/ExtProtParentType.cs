/*
 * Wraps one asynchronous lookup behind IExtProtType. Given a DataContextHelperService, an
 * IKeyedEntity and a cancellation token, it returns the file, version and project identifiers, the
 * file name and the project number for that entity.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    /// <summary>
    /// The delegate is set only by the constructor and cannot be replaced afterwards.
    /// </summary>
    public class ExtProtParentType : IExtProtType
    {
        /// <summary>
        /// Функция
        /// </summary>
        public ExtProtParentType(Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, CancellationToken, Task<(long FileId, long? VersionId, string? FileName, long ProjectRcId, long? VersionRcId, string? ProjectNumber)>> func) => Func = func;
        /// <summary>
        /// Функция
        /// </summary>
        public Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, CancellationToken, Task<(long FileId, long? VersionId, string? FileName, long ProjectRcId, long? VersionRcId, string? ProjectNumber)>> Func { get; }
    }
}

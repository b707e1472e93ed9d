/*
 * Describes ref file handling. It holds a per-type RefFilePolymorphicCorrectorInfo table and a
 * string-to-long map, and builds a RefFileSecurityServiceBase for one IRefFile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.Correctors;
using Briraria.Delo.Platform.Storage.Services.Security;

namespace Briraria.Delo.Platform.Storage.Services
{
    public interface IRefFileLogicDescriptor
    {

        Dictionary<Type, RefFilePolymorphicCorrectorInfo> Info { get; }

        Dictionary<string, long> Map { get; }

        /// <summary>
        /// Builds the security service asynchronously from both the data context helper and the
        /// file; it can be cancelled.
        /// </summary>
        Task<RefFileSecurityServiceBase> CreateSecurityServiceAsync(DataContextHelperService dataContextHelper, IRefFile refFile, System.Threading.CancellationToken cancellationToken = default);
    }
}

/*
 * Per entity type, gives a getter for the entity's parent, plus the TechRightBase to apply and
 * whether user groups are considered.
 */
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Platform.Storage;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    public interface IClassifDueLogicTypes
    {
        /// <summary>
        /// Each parent getter takes the data context helper, the entity and a cancellation token.
        /// </summary>
        Dictionary<Type, Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<IKeyedEntity>>> ClassifGetParentMap { get; }
        Dictionary<Type, (TechRightBase TechRight, bool ConsiderUserGroup)> SupportedTypes { get; }
    }
}

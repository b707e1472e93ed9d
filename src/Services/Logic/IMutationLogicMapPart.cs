/*
 * Supplies an indexed, read-only list of MutationLogicMapPartItem entries.
 */
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    public interface IMutationLogicMapPart
    {
        IReadOnlyList<MutationLogicMapPartItem> SupportedTypes { get; }
    }
    
}

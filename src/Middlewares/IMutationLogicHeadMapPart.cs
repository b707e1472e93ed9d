/*
 * Exposes a dictionary giving the MutationLogicHeadRules for each entity type it covers.
 */
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public interface IMutationLogicHeadMapPart
    {
        Dictionary<Type, MutationLogicHeadRules> Entities { get; }
    }
    
}

/*
 * Maps each entity type to the MutationLogicAspectMapItem that registers aspect logic for it.
 */
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    public interface IMutationLogicAspectMapPart
    {
        Dictionary<Type, MutationLogicAspectMapItem> SupportedTypes { get; }
    }
    
}

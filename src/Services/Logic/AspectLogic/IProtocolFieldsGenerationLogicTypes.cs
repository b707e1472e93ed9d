/*
 * Maps each entity type that gets protocol fields generated to the
 * ProtocolFieldsGenerationFillMode it uses.
 */
using System;
using System.Collections.Generic;

using Briraria.Delo.Platform.Storage.Constants;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    public interface IProtocolFieldsGenerationLogicTypes
    {
        Dictionary<Type, ProtocolFieldsGenerationFillMode> SupportedTypes { get; }
    }
}

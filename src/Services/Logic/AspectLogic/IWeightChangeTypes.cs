/*
 * Keyed by a string rather than a Type; each key maps to its WeightChangeParams.
 */
using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Platform.Storage;

using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    public interface IWeightChangeTypes
    {
        Dictionary<string, WeightChangeParams> SupportedTypes { get; }
    }
}

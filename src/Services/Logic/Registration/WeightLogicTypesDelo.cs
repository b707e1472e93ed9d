using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration;

internal partial class WeightLogicTypesDelo : IWeightLogicTypes
{
    /// <summary>
    /// Необходимо в каждом наследнике добавить список всех типов схем для текущего типа
    /// </summary>
    public Dictionary<Type, List<WeightParamsRecord>> SupportedTypes => _supportedTypes;
}

/*
 * Maps each entity type to a list of WeightParamsRecord entries, so one type can carry several
 * records.
 */
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    public interface IWeightLogicTypes
    {
        Dictionary<Type, List<WeightParamsRecord>> SupportedTypes { get; }
    }
}

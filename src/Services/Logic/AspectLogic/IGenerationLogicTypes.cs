using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    /// <summary>
    /// SeqName is one value for the whole part, while SupportedTypes holds a string per type.
    /// AdditionalActions is a separate dictionary, so a type may have an action without being in
    /// SupportedTypes.
    /// </summary>
    public interface IGenerationLogicTypes
    {
        /// <summary>
        /// Имя ключа, который будет создан в базе данных для таких объектов.
        /// </summary>
        string SeqName { get; }

        /// <summary>
        /// Supported entity types.
        /// </summary>
        Dictionary<Type, string> SupportedTypes { get; }
        
        /// <summary>
        /// Additional actions that will be performed at the same time as the Pk generation logic.
        /// </summary>
        Dictionary<Type, Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task>> AdditionalActions { get; }
    }
}

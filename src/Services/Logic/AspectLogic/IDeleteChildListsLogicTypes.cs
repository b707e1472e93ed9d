using System;
using System.Collections.Generic;

using Briraria.Platform.Storage;

using Briraria.Delo.Platform.Storage.Model;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    /// <summary>
    /// Loaders return Task of IEnumerable, and a key may list several loaders. A type registered
    /// with an empty list has nothing to call.
    /// </summary>
    public interface IDeleteChildListsLogicTypes
    {
        /// <summary>Список поддерживаемых типов</summary>
        /// <remarks>
        /// Key   - Тип удаляемой сущности
        /// Value - Список методов, возвращающих дочерние объекты для удаления, в параметры принимают DataContext и контроллируемую
        ///         сущность
        /// </remarks>
        Dictionary<Type, List<Func<IDataContext, IKeyedEntity, Task<IEnumerable<IKeyedEntity>>>>> SupportedTypes { get; }
    }
}

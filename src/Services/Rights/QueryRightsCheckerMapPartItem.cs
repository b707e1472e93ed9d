using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Rights
{
    /// <summary>
    /// Элемент расширения для QueryRightsCheckerMap.
    /// </summary>
    public class QueryRightsCheckerMapPartItem
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="checker">
        /// Функция-провайдер по созданию проверки прав на query объектов.
        /// </param>
        /// <param name="types">
        /// Список типов, которые обрабатываются данной проверкой прав на query объектов.
        /// </param>
        public QueryRightsCheckerMapPartItem(Func<IServiceProvider, User, BaseQueryRightsChecker> checker,
                                                IEnumerable<Type> types)
        {
            // Types is stored as given and enumerated only when the map is built. A lazy sequence
            // is therefore evaluated at that point, and an empty one registers nothing.
            Checker = checker;
            Types = types;
        }

        /// <summary>
        /// Проверка прав query объекта.
        /// </summary>
        public Func<IServiceProvider, User, BaseQueryRightsChecker> Checker { get; set; }

        /// <summary>
        /// Список типов, которые обрабатываются данной проверкой прав query объекта.
        /// </summary>
        public IEnumerable<Type> Types { get; set; }
    }
}

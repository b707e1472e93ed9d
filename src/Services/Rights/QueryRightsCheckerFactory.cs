using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using System;

namespace Briraria.Delo.Platform.Storage.Services.Rights
{
    /// <summary>
    /// Фабрика создания объектов пов проверке прав на query объекта.
    /// </summary>
    public class QueryRightsCheckerFactory
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly QueryRightsCheckerMap _map;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="serviceProvider">Провайдер сервисов, для получения сервисов из DI.</param>
        /// <param name="map">Маппинг проверки прав на тип объекта.</param>
        public QueryRightsCheckerFactory(IServiceProvider serviceProvider,
                                        QueryRightsCheckerMap map)
        {
            _serviceProvider = serviceProvider;
            _map = map;
        }

        /// <summary>
        /// Создает проверки прав query.
        /// </summary>
        /// <typeparam name="TEntity">Тип сущности</typeparam>
        /// <param name="user">Пользователь для которого проверяются права.</param>
        /// <returns>Проверка прав на query объекта.</returns>
        public BaseQueryRightsChecker CreateChecker<TEntity>(User user)
        {
            // The lookup uses the exact closed type passed as TEntity. An interface or base type
            // registered in the map does not match a derived type.
            if (_map.CheckerMap.TryGetValue(typeof(TEntity), out var creator))
            {
                // A new checker is built on every call and is bound to the given user, so checkers
                // are not shared between users.
                return creator(_serviceProvider, user);
            }

            //В маппинге не найдено проверки для данного типа.
            //считаем что доступ к такому типу запрещен.
            return new DeniedQueryRightsChecker(_serviceProvider, user);
        }
    }
}

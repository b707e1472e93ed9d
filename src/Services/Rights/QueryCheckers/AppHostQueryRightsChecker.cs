using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using System;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    /// <summary>
    /// Проверка прав query объекта для администрирования приложений. Контроль доступа домена.
    /// </summary>
    public class AppHostQueryRightsChecker : BaseQueryRightsChecker
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="serviceProvider">Провайдер сервисов DI, для получения сервисов.</param>
        /// <param name="user">Пользователь для которого проверяются права.</param>
        public AppHostQueryRightsChecker(IServiceProvider serviceProvider,
                                        User user)
            :base(serviceProvider, user)
        {
        }

        /// <inheritdoc />
        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            // Only the Admin absolute right is checked. A user without it gets an exception
            // instead of an empty result, so the query is rejected outright rather than filtered.
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                    "NO_RIGHT", AbsoluteRightNames.Admin);
            }
        }
    }
}

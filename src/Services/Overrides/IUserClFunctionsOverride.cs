using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache.Model;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Класс, содержащий методы бизнес-логики. Вызывается в бизнес-коде делопроизводства.
    /// Есть возможность переопределить методы для ЕИАС.
    /// Наследники должны быть зарегистрированы как <see cref="IUserClFunctionsOverride"/> и в <see cref="OverridesExtensions.AddDeloOverrides"/>.
    /// </summary>
    public interface IUserClFunctionsOverride
    {
        /// <summary>
        /// Получить права доступа
        /// </summary>
        /// <param name="rights">Права</param>
        /// <returns>Расширенные права</returns>
        [System.Obsolete("Используйте метод с AbsoluteRightBase")]
        IEnumerable<AbsoluteRight> GetUnlimitZoneOfAbsoluteRights(IEnumerable<AbsoluteRight> rights);

        /// <summary>
        /// Получить тип прав для проверки
        /// </summary>
        /// <returns>Тип</returns>
        string GetCheckRightsType();

        /// <summary>
        /// Проверить допустимость типа прав
        /// </summary>
        /// <param name="right">Код типа прав</param>
        /// <returns><c>true</c> Допустимый тип, <c>false</c> Недопустимый тип</returns>
        bool IsValidCheckRightsType(string right);

        /// <summary>
        /// Получить права доступа
        /// </summary>
        /// <param name="rights">Права</param>
        /// <returns>Расширенные права</returns>
        public IEnumerable<AbsoluteRightBase> GetUnlimitZoneOfAbsoluteRights(IEnumerable<AbsoluteRightBase> rights)
            => GetUnlimitZoneOfAbsoluteRights(rights.Select(p => (AbsoluteRight)(int)p)).Select(p => AbsoluteRightBase.GetInstance((int)p));
    }
}

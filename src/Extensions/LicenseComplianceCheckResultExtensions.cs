using System;

using Briraria.Delo.Platform.Storage.License;
using Briraria.Platform.Licensing.Extensions;
using Briraria.Platform.Licensing.Models;

namespace Briraria.Delo.Platform.Storage.Extensions;

/// <summary>
/// Класс расширения <see cref="LicenseComplianceCheckResult"/>
/// </summary>
public static class LicenseComplianceCheckResultExtensions
{
    /// <summary>
    /// Проверка доступности кода подсистемы
    /// </summary>
    /// <param name="result">Результаты проверки лицензии.</param>
    /// <param name="subSystem">Код подсистемы</param>
    /// <returns></returns>
    [Obsolete("Используйте метод с передачей SubSystemBase")]
    public static bool IsOptionAvailable(
        this LicenseComplianceCheckResult result,
        DeloSubSystem subSystem) =>
        result.IsOptionAvailable(subSystem.ToString());

    /// <summary>
    /// Проверка доступности кода подсистемы
    /// </summary>
    /// <param name="result">Результаты проверки лицензии.</param>
    /// <param name="subSystem">Код подсистемы</param>
    /// <returns></returns>
    public static bool IsOptionAvailable(
        this LicenseComplianceCheckResult result,
        SubSystemBase subSystem) =>
        result.IsOptionAvailable(subSystem.Code);
}

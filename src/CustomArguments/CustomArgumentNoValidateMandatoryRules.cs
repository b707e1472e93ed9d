using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент для установки флага метаданной "без проверки обязательности всех обязательных полей", при создании ссылки на файл
    /// Используется при создании связи авторизации на перенос документа (задание 3084145)
    /// </summary>
    public class CustomArgumentNoValidateMandatoryRules
    {

    }
}

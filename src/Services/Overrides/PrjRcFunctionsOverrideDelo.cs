using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Поведение переопределяемых методов в делопроизводстве
    /// </summary>
    internal class PrjRcFunctionsOverrideDelo : IPrjRcFunctionsOverride
    {
        /// <summary>
        /// Логика автоматического формирования номера на основе поставленного шаблона
        /// </summary>
        /// <param name="s">номер до формирования</param>
        /// <remarks>
        /// Применяется в операции PrjRcLogic
        /// </remarks>
        public string NumcreationDefaultTemplateItem(string s, IPrjRc prjRc)
        {
            // Ничего не делаем. В делопроизводстве ставим номер вручную
            return s;
        }
    }
}

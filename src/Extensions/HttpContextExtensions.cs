/*
 * Reads two per-request settings from the query string of an ASP.NET Core request: a rights-check
 * flag, and a card view context. The view context is built once from card_id, cabinet_id and
 * vcMode and kept in HttpContext.Items. Later calls in the same request return that same object.
 */
using System;

using Briraria.Delo.Platform.Storage.Middlewares;

using Microsoft.AspNetCore.Http;

namespace Briraria.Delo.Platform.Storage.Extensions;

/// <summary>
/// Класс реализует расширения для класса <see cref="HttpContext"/> для работы с ДЕЛО.Хранилищем и
/// контекстом карточки.
/// </summary>
public static class HttpContextExtensions
{
    /// <summary>
    /// Возвращает значение параметра проверки прав доступа, переданное пользователем в запросе.
    /// </summary>
    /// <param name="httpContext"></param>
    /// <returns></returns>
    public static bool VerifyRights(this HttpContext httpContext)
    {
        // Converting StringValues to string joins repeated parameters with commas, so
        // verify_rights=0&verify_rights=0 becomes "0,0" and is read as true.
        var verifyRights = (string)httpContext.Request.Query["verify_rights"];
        if (!string.IsNullOrEmpty(verifyRights))
        {
            // Only "false" in any letter case, or exactly "0", turns the check off. A missing or
            // empty parameter, "no", or "false " with a trailing space all give true.
            if (verifyRights.Equals("false", StringComparison.OrdinalIgnoreCase) || verifyRights == "0")
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Возвращает контекст карточки ДЕЛО. Если в запросе не переданы идентификатор карточки и режим
    /// открытия, контекст карточки необходимо предварительно сохранить методом SaveDeloContexts в
    /// хранилище. Если открывается уже сохраненный контекст, идентификатор карточки и режим
    /// открытия не указываются.
    /// </summary>
    /// <param name="httpContext"></param>
    /// <returns></returns>
    public static ViewContext GetViewContext(this HttpContext httpContext)
    {
        // If a ViewContext is already stored under this key for the request, it is returned as is,
        // so the query string is parsed only on the first call.
        if (httpContext.Items.TryGetValue("Briraria.Delo.Platform.Storage.Middlewares.DeloContextAdditionalInfo", out object ctxObj) && ctxObj is ViewContext contextObj)
        {
            return contextObj;
        }

        var cardid = (string)httpContext.Request.Query["card_id"];
        var s_cab = (string)httpContext.Request.Query["cabinet_id"];
        var mode = (string)httpContext.Request.Query["vcMode"];

        long cab = 0;
        // A missing or non-numeric cabinet_id, such as "abc", leaves the cabinet at 0. card_id and
        // vcMode stay null when they are absent.
        if (long.TryParse(s_cab, out long lcab))
        {
            cab = lcab;
        }

        var viewContext = new ViewContext
        {
            CurrentCardDue = cardid,
            CurrentCabIsn = cab,
            VcMode = mode
        };
        httpContext.Items.Add(
            "Briraria.Delo.Platform.Storage.Middlewares.DeloContextAdditionalInfo", viewContext);

        return viewContext;
    }
}

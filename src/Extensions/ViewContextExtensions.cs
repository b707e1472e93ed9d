/*
 * Reads a document key from ViewContext.VcMode values written as "code:number", such as
 * "repeat:42" or "acord:42". The two internal helpers fix the code and share one private parser.
 */
namespace Briraria.Delo.Platform.Storage.Extensions;

using Briraria.Delo.Platform.Storage.Middlewares;

/// <summary>
/// Методы расширения для <see cref="ViewContext"/>
/// </summary>
public static class ViewContextExtensions
{
    private static bool TryGetVcModeValue(this ViewContext viewContext, string code, out long isnDoc)
    {
        var vcMode = viewContext.VcMode;
        // A null or empty mode, or one with another prefix, gives false and 0.
        if (string.IsNullOrEmpty(vcMode) || vcMode.StartsWith(code) == false)
        {
            isnDoc = 0;
            return false;
        }

        var splitVcModeParam = vcMode.Split(':');
        // This takes the part after the first colon: "repeat:42" gives 42 and true, while
        // "repeat:0" gives false. A non-numeric part makes long.Parse throw.
        isnDoc = long.Parse(splitVcModeParam[1]);
        return isnDoc > 0;
    }

    internal static bool TryGetVcModeRepeatValue(this ViewContext viewContext, out long isnDoc)
    {
        const string code = "repeat:";

        return viewContext.TryGetVcModeValue(code, out isnDoc);
    }

    internal static bool TryGetVcModeAcordValue(this ViewContext viewContext, out long isnDoc)
    {
        const string code = "acord:";

        return viewContext.TryGetVcModeValue(code, out isnDoc);
    }
}

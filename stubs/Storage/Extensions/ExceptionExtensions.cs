// Stand-in for the host platform's exception extensions (Briraria.Platform.Storage.Extensions):
// an error code carried in Exception.Data, the generic storage conversion and the message chain.
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.Extensions;

public static class ExceptionExtensions
{
    public const string CodeKey = "Code";

    public static T SetCode<T>(this T exception, string code) where T : Exception
    {
        exception.Data[CodeKey] = code;
        return exception;
    }

    public static string GetCode(this Exception exception) => exception.Data[CodeKey] as string;

    /// <summary>
    /// An EF update error is reported by its database cause; any other exception stays as it is.
    /// </summary>
    public static Exception AsStorageException(this Exception exception)
        => exception is DbUpdateException { InnerException: not null } update ? update.InnerException : exception;

    public static string GetAllMessages(this Exception exception, bool withInner, bool withStackTrace)
    {
        var messages = new List<string>();
        for (var e = exception; e != null; e = withInner ? e.InnerException : null)
            messages.Add(withStackTrace ? $"{e.Message}{Environment.NewLine}{e.StackTrace}" : e.Message);
        return string.Join(Environment.NewLine, messages);
    }
}

/*
 * Builds a stored file's full path with Path.Combine, joining its folder path and its Id; for
 * example, "a/b" and "f1" give "a/b/f1" where '/' is the separator.
 */
using System.IO;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Extensions;

/// <summary>
/// Класс ограниченного назначения, расширяющий функционал объекта LibFilelink.
/// Предназначен только для внутреннего использования.
/// </summary>
public static class LibFilelinkExtensions
{
    /// <summary>
    /// Возвращает полный путь к файлу в хранилище.
    /// </summary>
    public static string GetPath(this ILibFilelink filelink)
    {
        return Path.Combine(filelink.Path, filelink.Id);
    }
}

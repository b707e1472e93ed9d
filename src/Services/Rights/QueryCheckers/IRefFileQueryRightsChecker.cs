using System.Threading.Tasks;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

/// <summary>
/// The rules of reading files (IRefFile, IRefFileAccess, IRefFileEds) by the kind of their owner,
/// for <see cref="RefFileQueryRightsChecker"/>.
/// </summary>
public interface IRefFileQueryRightsChecker
{
    /// <summary>
    /// Whether files loaded through their owner need no check of their own.
    /// </summary>
    bool PassWhenLinked<T>(QueryContext<T> context);

    /// <summary>
    /// The owner kind of files loaded through an owner; 0 when none is implied.
    /// </summary>
    long GetRefFileTypeFromLinked<T>(QueryContext<T> context);

    /// <summary>
    /// Narrows the query to the files of that owner kind which the user may read; false when the
    /// kind is unknown.
    /// </summary>
    Task<bool> CheckRightsAsync<T>(QueryContext<T> context, long refFileType);
}

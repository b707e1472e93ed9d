using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IRefFileFunctionsOverride
    {
        Task<bool> CheckPrjGroupFileProtectedAsync(IPrjRc prjRc, IMiddlewareContext context);

        /// <summary>
        /// Both cards are optional and default to null, and the default body ignores them.
        /// </summary>
        Task CheckFilesSecurlevelAsync(IMiddlewareContext context, IPrjRc prjRc = null, IDocRc docRc = null) => Task.CompletedTask;

        /// <summary>
        /// Joins a new file to its library link: the link (when the file has one) takes the key of
        /// the file as the getter reads it. callerInfo names the caller.
        /// </summary>
        async Task NewFileServiceSaveLinkAsync(IRefFile refFile, Func<long, Task<IRefFile>> getRefFile, string callerInfo)
        {
            var file = await getRefFile(refFile.IsnRefFile) ?? refFile;
            if (refFile.LibFilelink is { } link)
                link.IsnRefFile = file.IsnRefFile;
        }
    }
}

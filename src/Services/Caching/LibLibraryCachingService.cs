/*
 * Builds one LibLibrary snapshot from every library and parameter, indexed three ways: parameters
 * attached to each library, libraries by name, and parameter values by library name then parameter
 * name. The base caching service calls GetFunc to rebuild it, and drops it when a library or
 * parameter entity changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    public class LibLibraryCachingService : BaseSingleObjectCachingService<IDataContext, IDataContextCaching, LibLibrary>
    {
        public LibLibraryCachingService(BaseCachingServiceDependencies deps)
            : base(deps, _entityInterfaces) { }

        private new static readonly Dictionary<string, (string keyField, bool global)> _entityInterfaces =
                                new Dictionary<string, (string keyField, bool global)>
                                {
                                    { typeof(ILibLibrary).Name, (null, false) },
                                    { typeof(ILibParam).Name, (null, false) }
                                };

        protected override string ServiceName => nameof(LibLibrary);

        protected override async Task<LibLibrary> GetFunc(IDataContextCaching dbContext, CancellationToken cancellationToken)
        {
            var libraries = await dbContext.LibLibraries.AsNoTracking().ToListAsync(cancellationToken);
            // The Include fills each parameter's owning library, which the grouping by library
            // name below reads.
            var libParams = await dbContext.LibParams.AsNoTracking().Include(p => p.LibLibrary).ToListAsync(cancellationToken);

            var libParamsByLibrary = libParams
                .GroupBy(p => p.IsnLibrary)
                .ToDictionary(p => p.Key, p => p.ToList());
            foreach (var library in libraries)
            {
                // Libraries with no parameters are skipped here, so their LibParams stays as
                // loaded.
                if (libParamsByLibrary.TryGetValue(library.IsnLibrary.Value, out var libraryParams))
                {
                    library.LibParams = libraryParams;
                }
            }

            // Two libraries with the same Name make ToDictionary throw, so names must be unique.
            var librariesByName = libraries.ToDictionary(p => p.Name, p => p);

            // Params (Lib1,"x","1") and (Lib1,"y","2") give {"Lib1": {"x":"1","y":"2"}}. A
            // repeated ParamName within one library throws.
            var libParamsByLibraryName = libParams
                .GroupBy(p => p.LibLibrary.Name)
                .ToDictionary(p => p.Key, p => (IReadOnlyDictionary<string, string>)p.ToList().ToDictionary(d => d.ParamName, d => d.ParamValue));

            return new LibLibrary(libraries, libParamsByLibraryName, librariesByName);
        }
    }
}

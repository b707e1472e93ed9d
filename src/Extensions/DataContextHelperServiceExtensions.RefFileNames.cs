/*
 * Projects the rows of the file grid query for a given ISN and lock flag into reference file name
 * results, reading each row's ISN_REF_FILE_NAME and FILE_NAME columns.
 */
namespace Briraria.Delo.Platform.Storage.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Briraria.Delo.Platform.Storage.Model;
    using Briraria.Platform.Storage.Services.Implementations.Mapping.FromTemp;
    using Briraria.Delo.Platform.Storage.Services.Implementations.HelperServices;

    public static partial class DataContextHelperServiceExtensions
    {
        public static async Task<IEnumerable<IRefFileNameResult>> GetRefFileNamesAsync(
            this IDataContextHelperService helperService,
            long isn,
            bool locked,
            TempTableSaverContext tempTables = null
        )
        {
            var queryResult = await helperService.QueryForFileGrid(isn, locked);
            // The Select is deferred, so the projection runs only when the caller enumerates; a
            // row whose ISN_REF_FILE_NAME text does not parse as a long throws FormatException
            // then, and a null column value fails on ToString.
            return queryResult.Select(x => new RefFileNameResult
            {
                Isn = long.Parse(x["ISN_REF_FILE_NAME"].ToString()),
                Name = x["FILE_NAME"].ToString()
            });
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Implementations.HelperServices;

/// <summary>
/// The rows of the file grid of a record, by column name.
/// </summary>
public interface IDataContextHelperService
{
    Task<IEnumerable<IReadOnlyDictionary<string, object>>> QueryForFileGrid(long isn, bool locked);
}

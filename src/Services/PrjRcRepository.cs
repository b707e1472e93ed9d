using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// Reads of the stored projects that the project builder needs.
/// </summary>
public class PrjRcRepository(IDataContext dataContext)
{
    private readonly IDataContext _dataContext = dataContext;

    /// <summary>
    /// The highest system note of the visas and signatures of the project; none when none has one.
    /// </summary>
    public long? GetMaxPrjRcSysNote(long isnPrj)
        => _dataContext.PrjVisaSigns.Where(p => p.IsnPrj == isnPrj).Max(p => p.SysNote);
}

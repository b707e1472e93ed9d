// Stand-in for the host platform's temporary-table context (Briraria.Platform.Storage.Services.Implementations.Mapping.FromTemp):
// passed along by the module, never read by it.
namespace Briraria.Platform.Storage.Services.Implementations.Mapping.FromTemp;

public class TempTableSaverContext
{
}

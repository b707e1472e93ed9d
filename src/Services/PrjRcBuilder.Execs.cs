using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// The executors of a new or restored version of a project.
/// </summary>
public partial class PrjRcBuilder
{
    /// <summary>
    /// Whether the executor manages the approval: when it manages the endorsement, the signing
    /// and the process alike (as a prepare task gives the right).
    /// </summary>
    private static long? CanManageApproval(IPrjExec exec)
        => Math.Min(Math.Min(exec.CanManageSign ?? 0, exec.CanManageProcess ?? 0), exec.CanManageEndorse ?? 0);

    /// <summary>
    /// Makes the project's executor list hold the executors stored for isnPrj: a restored project
    /// (isnPrj is its own key) gets its stored rows as they are; a new version gets those it lacks
    /// (by person) added.
    /// </summary>
    private async Task RecompileExecsAsync(IPrjRc prjRc, long isnPrj, CancellationToken cancellationToken)
    {
        var stored = await _dataContext.PrjExecs
            .Include(p => p.Person)
            .Where(p => p.IsnPrj == isnPrj)
            .OrderBy(p => p.Ordernum)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        if (prjRc.IsnPrj == isnPrj)
        {
            prjRc.PrjExecs = stored;
            return;
        }

        foreach (var exec in stored)
        {
            await _prjRcHelperService.AppendPrjExecAsync(exec.DuePerson, exec.IsExec == 1, cancellationToken);
        }
    }
}

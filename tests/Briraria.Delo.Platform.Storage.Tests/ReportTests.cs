/*
 * Checks that a report claim on a personal search request is changed by its owner and refused to
 * any other user. Both users have no absolute rights, so the claim's owner alone decides.
 * Frequency is read back through a fresh ungated scope after each change.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Report claims and results through the mutation pipeline, behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ReportTests(Database database)
{
    [Fact]
    public async Task OwnClaimIsSavedAndAnotherUsersClaimIsRefused()
    {
        await database.AddUserAsync(311, "0");
        await database.AddUserAsync(312, "0");
        await database.SeedAsync(db =>
        {
            // A personal request with a claim owned by 311 and waiting, so it is not being built.
            Database.Add<ISrchRequest>(db, p => { p.IsnRequest = 3110; p.SrchKindName = "wrep.rc"; p.Personal = 1; });
            Database.Add<IReportClaim>(db, p =>
            {
                p.IsnReportClaim = 3111; p.IsnRequest = 3110; p.IsnUser = 311;
                p.Frequency = ReportClaimFrequency.Once; p.ReportStatus = ReportClaimWorkStatus.Waiting;
            });
        });

        // The owner changes the claim of a personal request that is not being built.
        await Database.MutateAsync(database.BehindTheGate, 311,
            db => db.ReportClaims.Single(p => p.IsnReportClaim == 3111).Frequency = ReportClaimFrequency.Weekly);
        // The owner's change is stored.
        Assert.Equal(ReportClaimFrequency.Weekly, await ReadFrequencyAsync());

        // Another user may not change it.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 312,
            db => db.ReportClaims.Single(p => p.IsnReportClaim == 3111).Frequency = ReportClaimFrequency.Daily));
        // The refusal leaves the owner's value unchanged.
        Assert.Equal("REPORT_NOT_ENOUGH_RIGHTS", refused.GetCode());
        Assert.Equal(ReportClaimFrequency.Weekly, await ReadFrequencyAsync());
    }

    private async Task<ReportClaimFrequency> ReadFrequencyAsync()
    {
        await using var scope = database.Provider.CreateAsyncScope();
        // Read without tracking, straight from the stored row.
        return await scope.ServiceProvider.GetRequiredService<IDataContext>().ReportClaims.AsNoTracking()
            .Where(p => p.IsnReportClaim == 3111).Select(p => p.Frequency).SingleAsync();
    }
}

/*
 * Checks what the mutation pipeline does around the business logic. It tests which changes reach
 * the ext_prot table as failed or successful, and which are pushed to the search index. It also
 * tests that report changes fail with their own error when report settings are missing. Saves go
 * through the BehindTheGate provider. Protocol rows and index pushes arrive in the background, so
 * the tests poll for them with a bounded wait.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Search.Indexer.Services.Components;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// What the pipeline does around the logic: the extended protocol and the search index of a change
/// that is refused, rolled back or saved; the settings that the reports need.
/// </summary>
[Collection(nameof(Database))]
public class PipelineOrderTests(Database database)
{
    /// <summary>
    /// Passed as the second argument of AddUserAsync for both users. Only 5605 also gets technical
    /// right 22.
    /// </summary>
    private const string Admin = "1";

    [Fact]
    public async Task OnlyASavedChangeIsProtocolledAsSuccessAndPushedToTheIndex()
    {
        // Technical rights by position: 22 certificate management.
        await database.AddUserAsync(5605, Admin, new string('0', 21) + "1");
        await database.AddUserAsync(5606, Admin);
        // ClassifName is set so that the protocol's UserId reads "User 5605" or "User 5606", the
        // values WaitForRowsAsync filters on. The seeded category holds serial 56:00, which the
        // duplicate below reuses.
        await database.SeedAsync(db =>
        {
            foreach (var user in db.UserCls.Where(p => p.IsnLclassif == 5605 || p.IsnLclassif == 5606))
                user.ClassifName = $"User {user.IsnLclassif}";
            Database.Add<ICaCategory>(db, p => { p.IsnCaCategory = 5600030; p.IsnEdsCategory = 5600; p.CaSerial = "56:00"; p.CaSubject = "CN=5600"; });
        });
        long saved = 0;
        // Runs one save of a new category. The third lambda records the positive key the save gave
        // the single temporary key, and the fourth marks the context's protocol operation as a
        // mutation.
        Task AddAsync(long userId, string serial) => Database.MutateAsync(database.BehindTheGate, userId,
            db => Database.Add<ICaCategory>(db, p => { p.IsnCaCategory = -10001; p.IsnEdsCategory = 5600; p.CaSerial = serial; p.CaSubject = "CN=5600"; }),
            dch => saved = dch.SequenceMap.Single().Value.GetKey(dch.SequenceMap.Keys.Single())!.Value,
            c => c.GetDeloContext().ExtProtOperationType = ExtProtOperationType.Mutation);

        // Refused by its logic (no right), rolled back after the save (a double), saved.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => AddAsync(5606, "56:01"));
        // 5605 holds right 22, so this call passes the right check and reaches the save with
        // serial 56:00, which already exists.
        var rolledBack = await Assert.ThrowsAsync<BusinessLogicException>(() => AddAsync(5605, "56:00"));
        await AddAsync(5605, "56:03");

        // The ordering puts failed rows first and then sorts by UserId, so the duplicate of 5605
        // comes before the refusal of 5606.
        var rows = await WaitForRowsAsync(3);
        // Failed rows carry the exception's message as ResultComment. IsnObject is compared only
        // for the successful row, where it must equal the key captured in saved.
        Assert.Equal([(ExtProtMessages.ExtProtResultFail, "User 5605", rolledBack.Message, null), (ExtProtMessages.ExtProtResultFail, "User 5606", refused.Message, null),
            (ExtProtMessages.ExtProtResultSuccess, "User 5605", null, (long?)saved)], rows.Select(p => (p.OperResult, p.UserId, p.ResultComment, p.OperResult == ExtProtMessages.ExtProtResultSuccess ? p.IsnObject : null)));
        var index = (PushObjectToIndexService)database.BehindTheGate.GetRequiredService<IPushObjectToIndexService>();
        // Polls up to 50 times, 100 ms apart (about five seconds), until the saved key reaches the
        // recording service. Key is matched as a one-element array holding a long.
        for (var i = 0; i < 50 && !index.Pushed.Any(p => p.Key is [long key] && key == saved); i++)
            await Task.Delay(100);
        // Every category pushed to the index is saved.
        var pushed = index.Pushed.Where(p => p.Type == typeof(ICaCategory)).Select(p => (long)p.Key[0]).ToList();
        await using var scope = database.Provider.CreateAsyncScope();
        // Every pushed category key is looked up in a fresh scope. Equality with the distinct,
        // sorted pushed keys means no refused or rolled-back category was pushed.
        Assert.Equal(pushed.Distinct().Order(), await scope.ServiceProvider.GetRequiredService<IDataContext>().CaCategories
            .Where(p => pushed.Contains(p.IsnCaCategory!.Value)).Select(p => p.IsnCaCategory!.Value).OrderBy(p => p).ToListAsync());
        Assert.Contains(saved, pushed);
    }

    [Fact]
    public async Task MissingReportSettingsGiveTheirOwnError()
    {
        // The seeded rows give user 5607 an existing request, a finished claim and a result to act
        // on.
        await database.AddUserAsync(5607, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<ISrchRequest>(db, p => { p.IsnRequest = 5600040; p.SrchKindName = "wrep.rc"; p.Personal = 1; });
            Database.Add<IReportClaim>(db, p =>
            {
                p.IsnReportClaim = 5600041; p.IsnRequest = 5600040; p.IsnUser = 5607;
                p.Frequency = ReportClaimFrequency.Once; p.ReportStatus = ReportClaimWorkStatus.Done;
            });
            Database.Add<IReportResult>(db, p => { p.IsnReportResult = 5600042; p.IsnReportClaim = 5600041; p.IsnUser = 5607; p.FilePath = "5600.pdf"; });
        });

        // A new claim checks the report storage; a deleted result's file is removed after the save.
        var claim = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 5607,
            db => Database.Add<IReportClaim>(db, p => { p.IsnReportClaim = -10001; p.IsnRequest = 5600040; p.IsnUser = 5607; p.Frequency = ReportClaimFrequency.Once; p.ReportStatus = ReportClaimWorkStatus.Waiting; })));
        var result = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 5607,
            db => db.SetDeletedState(db.ReportResults.Single(p => p.IsnReportResult == 5600042))));

        // The claim's error is compared by message against BusinessErrors and the deletion's by
        // code. Both name the same missing configuration.
        Assert.Equal(BusinessErrors.REPORT_NO_BACKGROUND_WORKER_CONFIG, claim.Message);
        Assert.Equal("REPORT_NO_BACKGROUND_WORKER_CONFIG", result.GetCode());
    }

    /// <summary>
    /// The rows are written in the background: the rows of the test's users, within a few seconds,
    /// failed ones first.
    /// </summary>
    private async Task<List<IExtProt>> WaitForRowsAsync(int count)
    {
        // At most 50 tries, 100 ms apart. Each try opens a new scope, so rows written in the
        // background since the last try are visible.
        for (var i = 0; i < 50; i++)
        {
            await using var scope = database.Provider.CreateAsyncScope();
            var rows = await scope.ServiceProvider.GetRequiredService<IDataContext>().ExtProts.AsNoTracking()
                .Where(p => p.UserId == "User 5605" || p.UserId == "User 5606").ToListAsync();
            // The >= check also accepts extra rows of these two users, and all of them go to the
            // caller.
            if (rows.Count >= count)
                return rows.OrderBy(p => p.OperResult != ExtProtMessages.ExtProtResultFail).ThenBy(p => p.UserId).ToList();
            await Task.Delay(100);
        }
        // Raised when fewer than count rows appear within the tries.
        throw new TimeoutException("No ext_prot rows of the test's users.");
    }
}

/*
 * Checks, through database.QueryAsync run under a user's id string, which rows each read rule lets
 * a user see. It covers document cards and their files by the card read view, user lists and
 * folders by owner or grant, protocol and notification books by a right, and project tasks,
 * competitors and dossier entries by the project read view. Each test adds a user, seeds rows with
 * SeedAsync, queries as that user and asserts the keys returned. The key ranges in the Where
 * clauses keep out rows that other tests of the shared Database collection seed.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The read rules of the checkers that the map part names, each through the query pipeline.
/// </summary>
[Collection(nameof(Database))]
public class QueryRightsTests(Database database)
{
    [Fact]
    public async Task CardsTheirRowsAndFilesFollowTheReadView()
    {
        await database.AddUserAsync(30, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IDocRc>(db, p => p.IsnDoc = 3001);
            Database.Add<IDocRc>(db, p => p.IsnDoc = 3002);
            // Only card 3001 gets a read view row for user 30, so card 3002 and its file 3012 are
            // expected to stay hidden.
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 30; p.IsnDoc = 3001; });
            Database.Add<IRefFile>(db, p => { p.IsnRefFile = 3011; p.IsnRefDoc = 3001; });
            Database.Add<IRefFile>(db, p => { p.IsnRefFile = 3012; p.IsnRefDoc = 3002; });
        });

        // The range 3000–3100 limits the result to this test's rows, since the database is shared.
        var cards = await database.QueryAsync("30", db => db.DocRcs.Where(p => p.IsnDoc > 3000 && p.IsnDoc < 3100));
        // File queries carry a ref file type argument; with RefFileDoc a file is expected to
        // follow its card, so only 3011 comes back.
        var files = await database.QueryAsync("30", db => db.RefFiles.Where(p => p.IsnRefFile > 3000 && p.IsnRefFile < 3100),
            query => query.SetRefFileTypeArgument(Constants.RefFileType.RefFileDoc));
        // Not awaited here: the task is handed to Assert.ThrowsAsync, which expects owner kind 11
        // to be refused with DeniedEntityAccessException.
        var unknownOwnerKind = database.QueryAsync("30", db => db.RefFiles, query => query.SetRefFileTypeArgument(11));

        Assert.Equal([3001L], cards.Select(p => p.IsnDoc.Value));
        Assert.Equal([3011L], files.Select(p => p.IsnRefFile));
        await Assert.ThrowsAsync<Exceptions.DeniedEntityAccessException>(() => unknownOwnerKind);
    }

    [Fact]
    public async Task ListsAndFoldersAreThoseOfTheUserOrSharedWithIt()
    {
        await database.AddUserAsync(31, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IUserLists>(db, p => { p.IsnList = 3101; p.IsnLclassif = 31; });
            // The list owned by -99 is expected to be visible to user 31 as well, while 3103 of
            // user 32 is not.
            Database.Add<IUserLists>(db, p => { p.IsnList = 3102; p.IsnLclassif = -99; });
            Database.Add<IUserLists>(db, p => { p.IsnList = 3103; p.IsnLclassif = 32; });
            Database.Add<IUfolder>(db, p => { p.IsnRefUfolder = 3111; p.IsnUser = 31; });
            Database.Add<IUfolder>(db, p => { p.IsnRefUfolder = 3112; p.IsnUser = 32; });
            Database.Add<IUfolder>(db, p => { p.IsnRefUfolder = 3113; p.IsnUser = 32; });
            // Folder 3112 of user 32 is granted to user 31, so it is read with 31's own 3111; 3113
            // has no grant and stays hidden.
            Database.Add<IUfolderAccess>(db, p => { p.IsnUfolder = 3112; p.IsnGrantee = 31; });
        });

        var lists = await database.QueryAsync("31", db => db.UserLists.Where(p => p.IsnList > 3100 && p.IsnList < 3200));
        var folders = await database.QueryAsync("31", db => db.Ufolders.Where(p => p.IsnRefUfolder > 3100 && p.IsnRefUfolder < 3200));

        // Order() is applied because the query gives no row order.
        Assert.Equal([3101L, 3102L], lists.Select(p => p.IsnList.Value).Order());
        Assert.Equal([3111L, 3112L], folders.Select(p => p.IsnRefUfolder.Value).Order());
    }

    [Fact]
    public async Task ProtocolAndNotificationBooksNeedTheirRights()
    {
        await database.AddUserAsync(33, "0");

        // Each query runs over an empty in-memory array, so the refusal comes from the entity type
        // and the user's rights rather than from any row.
        var protocol = await Assert.ThrowsAsync<BusinessLogicException>(() => database.QueryAsync("33", _ => Array.Empty<IProt>().AsQueryable()));
        var books = await Assert.ThrowsAsync<BusinessLogicException>(() => database.QueryAsync("33", _ => Array.Empty<INtfyEvent>().AsQueryable()));
        var subscriptions = await Assert.ThrowsAsync<BusinessLogicException>(() => database.QueryAsync("33", _ => Array.Empty<INtfySubscription>().AsQueryable()));

        // All three refusals are expected to carry the code NO_RIGHT.
        Assert.All([protocol, books, subscriptions], e => Assert.Equal("NO_RIGHT", e.GetCode()));
    }

    [Fact]
    public async Task ProjectTasksCompetitorsAndDossierEntriesFollowTheProjectsReadView()
    {
        await database.AddUserAsync(34, "0");
        await database.SeedAsync(db =>
        {
            // Both projects are alike apart from the read view row below, which ties only 3401 to
            // user 34.
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 3401; p.CurrentFlag = 1; p.DueDocgroup = "0.34."; p.PrjStage = 1; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 3402; p.CurrentFlag = 1; p.DueDocgroup = "0.34."; p.PrjStage = 1; });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 34; p.IsnPrj = 3401; });
            // KindObj 7 with IsnObj points each task at a project, so task 3412 follows hidden
            // project 3402.
            Database.Add<IProcessTask>(db, p => { p.IsnProcessTask = 3411; p.KindObj = 7; p.IsnObj = 3401; });
            Database.Add<IProcessTask>(db, p => { p.IsnProcessTask = 3412; p.KindObj = 7; p.IsnObj = 3402; });
            // Competitors hang off tasks, so 3422 of the hidden task 3412 is expected to be
            // filtered out with it.
            Database.Add<IProcessTaskCompetitor>(db, p => { p.IsnProcessTaskCompetitor = 3421; p.IsnProcessTask = 3411; });
            Database.Add<IProcessTaskCompetitor>(db, p => { p.IsnProcessTaskCompetitor = 3422; p.IsnProcessTask = 3412; });
        });
        // Dossier rows are inserted with raw SQL giving only isn_prj, one for each of the two
        // projects.
        await database.SeedAsync(db => db.Database.ExecuteSqlInterpolated($"INSERT INTO prj_rc_dossier (isn_prj) VALUES ({3401L}), ({3402L})"));

        var tasks = await database.QueryAsync("34", db => db.ProcessTasks.Where(p => p.IsnProcessTask > 3400 && p.IsnProcessTask < 3500));
        var competitors = await database.QueryAsync("34", db => db.ProcessTaskCompetitors.Where(p => p.IsnProcessTaskCompetitor > 3400 && p.IsnProcessTaskCompetitor < 3500));

        Assert.Equal([3411L], tasks.Select(p => p.IsnProcessTask.Value));
        Assert.Equal([3421L], competitors.Select(p => p.IsnProcessTaskCompetitor.Value));
        // So do a project's dossier entries.
        var dossierEntries = await database.QueryAsync("34", db => db.AsQueryable<IPrjRcDossier>().Where(p => p.IsnPrj > 3400 && p.IsnPrj < 3500));
        Assert.Equal([3401L], dossierEntries.Select(p => p.IsnPrj.Value));
    }
}

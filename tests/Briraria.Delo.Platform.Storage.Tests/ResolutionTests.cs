/*
 * Saves resolutions, their replies and repeat calendars through Database.MutateAsync behind
 * database.BehindTheGate, and checks which users may add them and what the save fills in. A draft
 * is expected to take the next weight after its siblings, to copy the card's KindDoc and to have
 * its text trimmed. The author right is expected to hold only where the user's department list
 * covers the resolution's due. Card readers are expected to read the saved resolutions and replies
 * through database.QueryAsync, and a repeat calendar is expected to be refused on an item but
 * saved on a sent resolution.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Resolutions on a card, saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ResolutionTests(Database database)
{
    /// <summary>
    /// Absolute rights by position: 5 AddResolution, 27 AddResolutionIsUnlim, 28
    /// AddResolutionProjectIsUnlim.
    /// </summary>
    private static readonly string AuthorRights = "00001" + new string('0', 21) + "11";

    [Fact]
    public async Task DraftResolutionIsAddedAfterItsSiblingsOrRefusedWithoutTheAuthorRight()
    {
        // User 191 holds the author rights; 192 holds none, though both read the card.
        await database.AddUserAsync(191, AuthorRights);
        await database.AddUserAsync(192, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 19101; p.KindDoc = 1; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 191; p.IsnDoc = 19101; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 192; p.IsnDoc = 19101; });
            // The existing sibling has Layer 1 and Weight 3, so the new draft is expected to take
            // Weight 4.
            Database.Add<IResolution>(db, p => { p.IsnResolution = 19111; p.IsnRefDoc = 19101; p.KindResolution = ResolutionKind.Resolution; p.Due = "0.191."; p.Layer = 1; p.Weight = 3; });
        });

        // No key given: the factory's provisional one holds the row until its sequence numbers it.
        void AddDraft(IDataContext db) => Database.Add<IResolution>(db, p =>
        {
            p.IsnRefDoc = 19101;
            p.KindResolution = ResolutionKind.Resolution;
            p.Due = "0.191.";
            // The trailing spaces are expected to be trimmed away on save.
            p.ResolutionText = "Prepare an answer  ";
        });

        // User 192 is refused with NO_RIGHT_DOUBLE, and the card still has only its one
        // resolution.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 192, AddDraft));
        Assert.Equal("NO_RIGHT_DOUBLE", refused.GetCode());
        Assert.Equal(1, await ReadAsync(db => db.Resolutions.CountAsync(p => p.IsnRefDoc == 19101)));

        await Database.MutateAsync(database.BehindTheGate, 191, AddDraft);

        var added = await ReadAsync(db => db.Resolutions.AsNoTracking().SingleAsync(p => p.IsnRefDoc == 19101 && p.IsnResolution != 19111));
        Assert.True(added.IsnResolution > 0);
        // Layer 1 and Weight 4 (sibling 3 plus 1), Approved and Confidentional 0, KindDoc 1 as on
        // the card, and the trimmed text.
        Assert.Equal((1L, 4L, 0L, 0L, 1L, "Prepare an answer"),
            (added.Layer, added.Weight, added.Approved, added.Confidentional, added.KindDoc, added.ResolutionText));
    }

    [Fact]
    public async Task ResolutionWithAChildAndRepliesIsReadByTheCardsReadersAndItsAuthorRightHoldsForItsDepartmentsOnly()
    {
        // Absolute rights by position: 5 AddResolution, held by 5400 for its department and by
        // 5401 with no department list.
        await database.AddUserAsync(5400, "00001");
        await database.AddUserAsync(5401, "00001");
        await database.AddUserAsync(5402, "0");
        await database.AddUserAsync(5403, "0");
        await database.SeedAsync(db =>
        {
            // User 5400's AddResolution right (function 5) is limited to department "0.R5400."
            // with Deep 0; 5401 has no such row.
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 5400; p.FuncNum = 5; p.Due = "0.R5400."; p.Deep = 0; p.Allowed = 1; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 5400001; p.KindDoc = 1; });
            // Users 5400, 5401 and 5402 read the card; 5403 does not.
            foreach (var user in new long[] { 5400, 5401, 5402 })
                Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = user; p.IsnDoc = 5400001; });
        });
        void AddResolution(IDataContext db)
        {
            // The parent entity, not a key, is given to the child and the replies, so all four
            // rows link before any of them has a real key.
            var parent = Database.Add<IResolution>(db, p => { p.IsnRefDoc = 5400001; p.KindResolution = ResolutionKind.Resolution; p.Due = "0.R5400."; p.ResolutionText = "Answer"; });
            Database.Add<IResolution>(db, p => { p.IsnRefDoc = 5400001; p.KindResolution = ResolutionKind.Resolution; p.Due = "0.R5400."; p.ParentResolution = parent; p.ResolutionText = "Draft it"; });
            foreach (var due in new[] { "0.R5400.1.", "0.R5400.2." })
                Database.Add<IReply>(db, p => { p.Resolution = parent; p.Due = due; });
        }

        // User 5401 has no department list and is refused with NO_RIGHT_DOUBLE; 5400 saves because
        // the due is its own department.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 5401, AddResolution));
        await Database.MutateAsync(database.BehindTheGate, 5400, AddResolution);

        Assert.Equal("NO_RIGHT_DOUBLE", refused.GetCode());
        // A reader of the card reads the resolutions and their replies; a user who does not read
        // the card reads none.
        var resolutions = await database.QueryAsync<IResolution>("5402", db => db.Resolutions.Where(p => p.IsnRefDoc == 5400001));
        // Replies are filtered through their Resolution navigation to the card.
        var replies = await database.QueryAsync<IReply>("5402", db => db.AsQueryable<IReply>().Where(p => p.Resolution.IsnRefDoc == 5400001));
        // Ordering by Layer puts the parent "Answer" before its child "Draft it".
        Assert.Equal(["Answer", "Draft it"], resolutions.OrderBy(p => p.Layer).Select(p => p.ResolutionText));
        Assert.Equal(["0.R5400.1.", "0.R5400.2."], replies.Select(p => p.Due).Order());
        Assert.Empty(await database.QueryAsync<IResolution>("5403", db => db.Resolutions.Where(p => p.IsnRefDoc == 5400001)));
    }

    [Fact]
    public async Task RepeatCalendarOfAnItemIsRefusedAndOfASentResolutionIsSaved()
    {
        await database.AddUserAsync(6300, AuthorRights);
        await database.SeedAsync(db =>
        {
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 6300001; p.KindDoc = 1; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 6300; p.IsnDoc = 6300001; });
            // 6300011 is an item and 6300012 a resolution sent today; a calendar is expected to be
            // saved only on the second.
            Database.Add<IResolution>(db, p => { p.IsnResolution = 6300011; p.IsnRefDoc = 6300001; p.KindResolution = ResolutionKind.Item; p.Due = "0.6300."; p.Layer = 1; p.Weight = 1; });
            Database.Add<IResolution>(db, p => { p.IsnResolution = 6300012; p.IsnRefDoc = 6300001; p.KindResolution = ResolutionKind.Resolution; p.SendDate = DateTime.Today; p.Due = "0.6300."; p.Layer = 1; p.Weight = 2; });
        });
        // Returns a mutation adding a repeat calendar for the given resolution key.
        Action<IDataContext> AddCalendar(long isnResolution) => db => Database.Add<IRepeatRes>(db, p => p.IsnActiveResolution = isnResolution);

        // The item is refused with an InvalidOperationException whose message is
        // REPEAT_RES_ITEM_INVALID.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => Database.MutateAsync(database.BehindTheGate, 6300, AddCalendar(6300011)));
        await Database.MutateAsync(database.BehindTheGate, 6300, AddCalendar(6300012));

        Assert.Equal(SystemErrors.REPEAT_RES_ITEM_INVALID, refused.Message);
        // Only the sent resolution's calendar is saved.
        Assert.Equal([6300012L], await ReadAsync(db => db.AsQueryable<IRepeatRes>().Where(p => p.IsnActiveResolution >= 6300011 && p.IsnActiveResolution <= 6300012).Select(p => p.IsnActiveResolution.Value).ToListAsync()));
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}

/*
 * Checks how reference files of cards and projects are added, changed, given access rows, copied
 * and signed when a user's change goes through the gated mutation pipeline, and which error code
 * refuses each forbidden change. SeedCardAsync gives a user a card, a read view of one doc and the
 * card function rows named by a flag string. Each test then acts as one or more users through
 * Database.MutateAsync, QueryAsync or MutateWithAsync, and checks the stored rows with ReadAsync.
 * Keys are built from the user id, such as 491 to 49101 to 49111, because every class in the
 * Database collection shares one database.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Files of a registration card saved through the mutation pipeline behind the licence gate: each
/// change is asked of the card's file rights.
/// </summary>
[Collection(nameof(Database))]
public class RefFileTests(Database database)
{
    /// <summary>
    /// A user who reads the card doc (by default id * 100 + 1; docgroup 0.(doc / 100).1., added with
    /// the card when it is not there yet) and holds there the card functions given as the positional
    /// flag string (13 add, 14 read, 15 update files).
    /// </summary>
    private async Task SeedCardAsync(long id, string funclist, Action<IDataContext> more = null, long? doc = null)
    {
        // Default doc key: for id 491 this is 491 * 100 + 1 = 49101.
        var isnDoc = doc ?? id * 100 + 1;
        // Integer division puts the doc's docgroup under its user: 49101 / 100 = 491, so due is
        // "0.491.1.". Callers that pass doc get a docgroup from that doc's own key, so 5500101
        // gives "0.55001.1.".
        var due = $"0.{isnDoc / 100}.1.";
        // The second argument is the absolute rights flag string, and "0" sets none of them.
        await database.AddUserAsync(id, "0");
        await database.SeedAsync(db =>
        {
            // The flag string on the user's card row must match the per-function rows added below.
            db.UserCards.Single(p => p.IsnLclassif == id).Funclist = funclist;
            // Positions are 1-based. With twelve '0's followed by "1", only n = 13 (add) gets a
            // row.
            for (var n = 1; n <= funclist.Length; n++)
            {
                if (funclist[n - 1] == '1')
                {
                    // A fresh local for each pass, so the lambda captures this function number and
                    // not the shared loop variable n.
                    var funcNum = n;
                    // The right is held on the user's own card "0.{id}." and is valid only in the
                    // docgroup of the seeded doc.
                    Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = id; p.DueCard = $"0.{id}."; p.FuncNum = funcNum; p.Due = due; p.Allowed = 1; });
                }
            }
            // A second user seeded on the same doc, such as 5502 on 5500101, finds the doc already
            // there and skips this block. Only its read view and function rows are added.
            if (!db.DocRcs.Any(p => p.IsnDoc == isnDoc))
            {
                // The docgroup node takes the key just below the doc, such as 49100 for 49101.
                Database.Add<IDocgroupCl>(db, p => { p.IsnNode = isnDoc - 1; p.Due = due; p.ClassifName = $"Docgroup {id}"; });
                Database.Add<IDocRc>(db, p => { p.IsnDoc = isnDoc; p.KindDoc = 1; p.DueDocgroup = due; });
            }
            // Without a read view row the user cannot see the doc at all, whatever its card
            // functions.
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = id; p.IsnDoc = isnDoc; });
            // Runs in the same seed after the doc exists, so extra rows such as files can point at
            // it.
            more?.Invoke(db);
        });
    }

    /// <summary>
    /// 491 holds function 13 (add files) on 49101. 492 reads the same card but holds no function.
    /// </summary>
    [Fact]
    public async Task FileAddedToACardTakesItsKeyAndTheCardAsOwnerOnlyWithTheAddRight()
    {
        await SeedCardAsync(491, new string('0', 12) + "1");
        // Reads the same card, with no card functions.
        await database.AddUserAsync(492, "0");
        // Doc 49101 was created by the 491 seed above. Here 492 only gets a read view of it.
        await database.SeedAsync(db => Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 492; p.IsnDoc = 49101; }));
        // Only name, description and contents are set. The key, owner, file type and doc kind are
        // left for the pipeline to fill, and the asserts below check them.
        void AddFile(IDataContext db) => db.DocRcs.Single(p => p.IsnDoc == 49101).RefFiles
            .Add(Database.Add<IRefFile>(db, p => { p.Name = "Order.txt"; p.Description = "Order 491"; p.Contents = new Handle([4, 8, 1]); }));

        // A refused change must not leave the file behind, as the next assert checks.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 492, AddFile));
        Assert.Equal("REF_FILE_NO_ADD_RIGHT", refused.GetCode());
        Assert.False(await ReadAsync(db => db.RefFiles.AnyAsync(p => p.Description == "Order 491")));

        await Database.MutateAsync(database.BehindTheGate, 491, AddFile);

        var file = await ReadAsync(db => db.RefFiles.SingleAsync(p => p.Description == "Order 491"));
        // The stored key equals the current value of seq_ref_file, so the new row took its number
        // from that sequence.
        Assert.Equal(await ReadAsync(db => db.Database.SqlQueryRaw<long>("select last_value as \"Value\" from seq_ref_file").SingleAsync()), file.IsnRefFile);
        // File type 1, owner and referenced doc both the card 49101, and kind 1 copied from the
        // card.
        Assert.Equal((1L, 49101L, 49101L, 1L), (file.RefFileType, file.IsnObject, file.IsnRefDoc, file.KindDoc));
        Assert.Equal([4, 8, 1], file.Contents.Data);
    }

    [Fact]
    public async Task ContentsOfAFileLockedByAnotherUserAreNotReplacedEvenWithTheUpdateRight()
    {
        // 494 holds the lock of the first file.
        await database.AddUserAsync(494, "0");
        // 493 holds functions 14 (read) and 15 (update files). The flags are thirteen '0's
        // followed by "11".
        await SeedCardAsync(493, new string('0', 13) + "11", db =>
        {
            // File 49311 is locked by user 494. File 49312 is unlocked.
            foreach (var (key, lockFlag) in new[] { (49311L, 1L), (49312L, 0L) })
            {
                Database.Add<IRefFile>(db, p =>
                {
                    p.IsnRefFile = key; p.IsnObject = 49301; p.IsnRefDoc = 49301; p.KindDoc = 1; p.RefFileType = 1; p.Name = $"{key}.txt";
                    p.LockFlag = lockFlag; p.IsnUserLock = lockFlag == 1 ? 494 : null; p.Contents = new Handle([1]);
                });
            }
        });
        // Builds a change that replaces the contents of the file with the given key.
        Action<IDataContext> Replace(long key) => db => db.RefFiles.Single(p => p.IsnRefFile == key).Contents = new Handle([4, 8, 3]);

        // Function 15 is not enough when another user holds the lock.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 493, Replace(49311)));
        Assert.Equal("REF_FILE_NO_EDIT_CONTENT_RIGHT", refused.GetCode());

        // The unlocked file is replaced by the same user.
        await Database.MutateAsync(database.BehindTheGate, 493, Replace(49312));

        // Ordered by key, the list pairs 49311 with its untouched [1] and 49312 with the new [4,
        // 8, 3].
        var contents = await ReadAsync(db => db.RefFiles.Where(p => p.IsnRefFile == 49311 || p.IsnRefFile == 49312)
            .OrderBy(p => p.IsnRefFile).Select(p => p.Contents).ToListAsync());
        Assert.Equal([[1], [4, 8, 3]], contents.Select(p => p.Data));
    }

    [Fact]
    public async Task AccessRowOfASavedFileIsAChangeOfTheFileAskedOfTheCardsFileRights()
    {
        // 497 only reads the files of its card, 498 also updates them.
        foreach (var (id, funclist) in new[] { (497L, new string('0', 13) + "1"), (498L, new string('0', 13) + "11") })
        {
            // Each user gets its own card id * 100 + 1 and file id * 100 + 11, so 497 has file
            // 49711 on 49701.
            await SeedCardAsync(id, funclist, db => Database.Add<IRefFile>(db, p =>
            {
                p.IsnRefFile = id * 100 + 11; p.IsnObject = id * 100 + 1; p.IsnRefDoc = id * 100 + 1; p.KindDoc = 1; p.RefFileType = 1; p.Name = $"{id}.txt"; p.Contents = new Handle([1]);
            }));
        }
        // Adding an access row through the file's collection counts as a change of the file, so it
        // is checked against the card's file rights.
        Action<IDataContext> Allow(long key) => db =>
        {
            var file = db.RefFiles.Single(p => p.IsnRefFile == key);
            // The access row points at the tracked file through its navigation, so no file key is
            // set here.
            file.RefFileAccesses.Add(Database.Add<IRefFileAccess>(db, p => { p.RefFile = file; p.DueDep = "0.499."; }));
        };

        // 497 holds only function 14 (read), so the new access row is refused as an edit of the
        // file's description.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 497, Allow(49711)));
        Assert.Equal("REF_FILE_NO_EDIT_DESCRIPTION_RIGHT", refused.GetCode());

        await Database.MutateAsync(database.BehindTheGate, 498, Allow(49811));

        // Only the row added by 498 was stored.
        var saved = await ReadAsync(db => db.RefFileAccesses.Where(p => p.IsnRefFile == 49711 || p.IsnRefFile == 49811).Select(p => p.IsnRefFile).ToListAsync());
        Assert.Equal([49811L], saved);
    }

    [Fact]
    public async Task NewProjectVersionsFileCopyIsSavedWithTheAccessListOfItsSource()
    {
        // 496 works with the current project 49601 as the executor of its department 0.496.1.;
        // the project's file is open to that department and to 0.496.2.
        await database.AddUserAsync(496, new string('0', 31) + "1");
        await database.SeedAsync(db =>
        {
            // The user's department equals the executor due set below, which ties 496 to the
            // project's executor row.
            db.UserCls.Single(p => p.IsnLclassif == 496).DueDep = "0.496.1.";
            // Docgroup node 49600 "0.496." holds the project.
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 49600; p.Due = "0.496."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Projects 496"; });
            foreach (var n in new[] { 1, 2 })
            {
                // Departments 4961 "0.496.1." and 4962 "0.496.2." are the ones the file is open
                // to.
                Database.Add<IDepartment>(db, p => { p.Due = $"0.496.{n}."; p.IsnNode = 4960 + n; p.Deleted = 0; p.ClassifName = $"Person {n}"; });
            }
            // Version 1 of project 49601 is the current one.
            Database.Add<IPrjRc>(db, p =>
            {
                p.IsnPrj = 49601; p.IsnPrjBatch = 49601; p.PrjVersion = 1; p.CurrentFlag = 1; p.DueDocgroup = "0.496."; p.PrjDate = new DateTime(2024, 3, 1);
                p.FreeNum = "P-496"; p.PrjStage = 1; p.IsnPrjStage = 1;
            });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 496; p.IsnPrj = 49601; });
            // The docgroup allows .txt files and only one file per project.
            Database.Add<IDgFileConstraint>(db, p => { p.IsnDocgroup = 49600; p.Category = "PRJ_RC"; p.Extensions = ".txt"; p.OneFile = 1; });
            // The source file uses SetAccess mode with two access rows, 49601 and 49602.
            var file = Database.Add<IRefFile>(db, p =>
            {
                p.IsnRefFile = 49601; p.IsnObject = 49601; p.IsnRefDoc = 49601; p.KindDoc = 7; p.RefFileType = 4; p.Name = "Text.txt"; p.Ordernum = 1;
                p.AccessMode = FileAccessMode.SetAccess; p.Contents = new Handle([4, 9, 6]);
            });
            foreach (var n in new[] { 1, 2 })
            {
                Database.Add<IRefFileAccess>(db, p => { p.IsnFileaccess = 49600 + n; p.IsnRefFile = 49601; p.DueDep = $"0.496.{n}."; });
            }
            // The executor row names the user's department and allows work with the project.
            Database.Add<IPrjExec>(db, p =>
            {
                p.IsnPrjExec = 49601; p.IsnPrj = 49601; p.DuePerson = "0.496.1."; p.IsExec = 1; p.Ordernum = 1; p.CanWorkWithPrj = 1;
            });
        });

        // Calls PrjRcBuilder directly in a mutation context for user "496" and does not go through
        // Database.MutateAsync.
        await using var scope = database.BehindTheGate.CreateAsyncScope();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("496");
        // Builds a new version of project 49601. Every flag here is fixed by the test, and only
        // files are checked.
        var prjRc = await scope.ServiceProvider.GetRequiredService<PrjRcBuilder>().BuildPrjRcVersionAsync(49601, copySecondaryVisa: false,
            withoutFiles: null, withoutTempRc: false, isnPrjVisaSigns: [], context, copyAllVisa: true, copyAllOldVisa: true);

        // The new version has exactly one file, and it has a new key.
        var copy = Assert.Single(prjRc.RefFiles);
        Assert.NotEqual(49601, copy.IsnRefFile);
        var accesses = await ReadAsync(db => db.RefFileAccesses.Where(p => p.IsnRefFile == copy.IsnRefFile).OrderBy(p => p.DueDep).ToListAsync());
        // The current value of seq_ref_file_access after the copy.
        var lastKey = await ReadAsync(db => db.Database.SqlQueryRaw<long>("select last_value as \"Value\" from seq_ref_file_access").SingleAsync());
        Assert.Equal(["0.496.1.", "0.496.2."], accesses.Select(p => p.DueDep));
        // Both copied access rows took the two newest sequence numbers. If lastKey is 120, their
        // keys are 119 and 120.
        Assert.Equal([lastKey - 1, lastKey], accesses.Select(p => p.IsnFileaccess).Order());
    }

    [Fact]
    public async Task OwnersOfFilesOtherThanCardsAreSaved()
    {
        // User 5011, an administrator (1), adds resolutions (5, 27, 28) and reads the buffer (technical right 35).
        await database.AddUserAsync(5011, "10001" + new string('0', 21) + "11", new string('0', 34) + "1");
        // Doc 5000111 is readable by 5011, and buffer folder 5000112 belongs to it.
        await database.SeedAsync(db =>
        {
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 5000111; p.KindDoc = 1; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 5011; p.IsnDoc = 5000111; });
            Database.Add<IBufFolder>(db, p => { p.IsnFolder = 5000112; p.KindFolder = BufFolderKind.Bkfi; p.Name = "Inbox 5011"; });
        });

        // A resolution with its executor's reply, and a buffer message.
        await Database.MutateAsync(database.BehindTheGate, 5011, db =>
        {
            // The resolution has no key. The reply and the message carry negative provisional
            // keys.
            var resolution = Database.Add<IResolution>(db, p => { p.IsnRefDoc = 5000111; p.KindResolution = ResolutionKind.Resolution; p.Due = "0.5011."; p.ResolutionText = "Answer"; });
            Database.Add<IReply>(db, p => { p.IsnReply = -10001; p.Resolution = resolution; p.Due = "0.5011."; });
            Database.Add<IBufMessage>(db, p => { p.IsnMessage = -10002; p.IsnFolder = 5000112; });
        });

        // A positive key shows the reply was renumbered and saved under its resolution.
        Assert.True(await ReadAsync(db => db.AsQueryable<IReply>().AnyAsync(p => p.Resolution.IsnRefDoc == 5000111 && p.IsnReply > 0)));
        // The buffer message was also saved in its folder with a positive key.
        Assert.True(await ReadAsync(db => db.AsQueryable<IBufMessage>().AnyAsync(p => p.IsnFolder == 5000112 && p.IsnMessage > 0)));
    }

    [Fact]
    public async Task FileOfAnAccessListIsReadChangedAndCopiedByTheCardsItNamesOnly()
    {
        // 5501 and 5502 read, add and update the files of card 5500101; its file is open to 5501's card only.
        var rights = new string('0', 12) + "111";
        // Card 5501 is given doc 5500101. The department row matches the card due "0.5501.", and
        // the only access row opens the file to that card.
        await SeedCardAsync(5501, rights, db =>
        {
            Database.Add<IDepartment>(db, p => { p.Due = "0.5501."; p.IsnNode = 5500001; p.Deleted = 0; p.ClassifName = "Card 5501"; });
            Database.Add<IRefFile>(db, p =>
            {
                p.IsnRefFile = 5500111; p.IsnObject = 5500101; p.IsnRefDoc = 5500101; p.KindDoc = 1; p.RefFileType = 1; p.Name = "Plan.txt"; p.Description = "Plan";
                p.AccessMode = FileAccessMode.SetAccess; p.Contents = new Handle([5, 5, 1]);
            });
            Database.Add<IRefFileAccess>(db, p => { p.IsnFileaccess = 5500111; p.IsnRefFile = 5500111; p.DueDep = "0.5501."; });
        }, doc: 5500101);
        // 5502 joins the same doc with the same rights, but the file's access list does not name
        // its card.
        await SeedCardAsync(5502, rights, doc: 5500101);
        // Lists the card's files as the given user, asking for files of the doc type.
        Task<List<IRefFile>> List(long user) => database.QueryAsync(user.ToString(), db => db.RefFiles.Where(p => p.IsnRefDoc == 5500101),
            query => query.SetRefFileTypeArgument(Constants.RefFileType.RefFileDoc));
        // Builds a change that renames the listed file.
        Action<IDataContext> Rename(string description) => db => db.RefFiles.Single(p => p.IsnRefFile == 5500111).Description = description;
        // Runs MutationHelperService.CopyRefFilesFromBuffer for doc 5500101 with file 5500111 as
        // its source.
        Task Copy(long user) => MutateWithAsync(user, (services, context) => services.GetRequiredService<MutationHelperService>().CopyRefFilesFromBuffer(5500101, 1,
            new CustomArguments.CustomArgumentCopyRefFilesFromBuffer { RefFiles = [new CustomArguments.RefFileFromBuffer { IsnRefFile = 5500111 }] }, context));
        // A new file of the card with the contents of the listed one.
        void CopyContents(IDataContext db) => Database.Add<IRefFile>(db, p => { p.IsnObject = 5500101; p.RefFileType = 1; p.Name = "Plan.txt"; p.Description = "Plan 5502"; })
            .Contents.SetSource(db.RefFiles.AsNoTracking().Single(p => p.IsnRefFile == 5500111).Contents, null);

        // 5501 sees the file, and 5502 sees nothing.
        Assert.Equal([5500111L], (await List(5501)).Select(p => p.IsnRefFile));
        Assert.Empty(await List(5502));
        // Renaming, copying and reusing the contents are each refused to 5502, each with its own
        // code.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 5502, Rename("Plan 5502")));
        Assert.Equal("REF_FILE_NO_EDIT_DESCRIPTION_RIGHT", refused.GetCode());
        refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Copy(5502));
        Assert.Equal("SFILE_13", refused.GetCode());
        refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 5502, CopyContents));
        Assert.Equal("OTHER_34", refused.GetCode());

        // The file is loaded without its access rows.
        await Database.MutateAsync(database.BehindTheGate, 5501, Rename("Plan 5501"));
        // Copies the file, which was already renamed by 5501 in the line above.
        await Copy(5501);

        // The copy is the card's only file other than the source.
        var copy = await ReadAsync(db => db.RefFiles.SingleAsync(p => p.IsnObject == 5500101 && p.IsnRefFile != 5500111));
        Assert.Equal("Plan 5501", await ReadAsync(db => db.RefFiles.Where(p => p.IsnRefFile == 5500111).Select(p => p.Description).SingleAsync()));
        // The copy takes the renamed description and the source's single access row "0.5501.".
        Assert.Equal(("Plan 5501", "0.5501."), (copy.Description, await ReadAsync(db => db.RefFileAccesses.Where(p => p.IsnRefFile == copy.IsnRefFile).Select(p => p.DueDep).SingleAsync())));
        Assert.Equal([5, 5, 1], copy.Contents.Data);
    }

    [Fact]
    public async Task FilesSignatureCountFollowsItsSignatures()
    {
        // 5504, an administrator, reads the files of its card.
        await SeedCardAsync(5504, new string('0', 13) + "1", db =>
        {
            // A "1" in the first absolute rights flag makes 5504 an administrator.
            db.UserCls.Single(p => p.IsnLclassif == 5504).DeloRights = "1";
            Database.Add<IRefFile>(db, p =>
            {
                p.IsnRefFile = 5500411; p.IsnObject = 5500401; p.IsnRefDoc = 5500401; p.KindDoc = 1; p.RefFileType = 1; p.Name = "Act.txt"; p.Contents = new Handle([1]);
            });
        }, doc: 5500401);
        // Reads the signature count that is stored on the file row.
        Task<long?> Count() => ReadAsync(db => db.RefFiles.Where(p => p.IsnRefFile == 5500411).Select(p => p.EdsCnt).SingleAsync());

        // Adding one signature with data raises the count to 1.
        await Database.MutateAsync(database.BehindTheGate, 5504,
            db => Database.Add<IRefFileEds>(db, p => p.IsnRefFile = 5500411).EdsData.SetSource(new MemoryStream(new byte[] { 5, 5 }), null));
        Assert.Equal(1L, await Count());
        // Marking that signature deleted brings the count back to 0.
        await Database.MutateAsync(database.BehindTheGate, 5504, db => db.SetDeletedState(db.RefFileEds.Single(p => p.IsnRefFile == 5500411)));
        Assert.Equal(0L, await Count());
    }

    /// <summary>
    /// Runs the module's own change as the user in a mutation context of its scope.
    /// </summary>
    private async Task MutateWithAsync(long userId, Func<IServiceProvider, MutationContext, Task> change)
    {
        // The scope comes from the gated provider, as Database.MutateAsync uses.
        await using var scope = database.BehindTheGate.CreateAsyncScope();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync(userId.ToString());
        // Binds the scope's DataContextHelperService to this context before the change runs.
        scope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(context);
        await change(scope.ServiceProvider, context);
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        // Each read opens and disposes its own scope of the ungated provider, so asserts see
        // stored rows and not entities tracked by the change.
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}

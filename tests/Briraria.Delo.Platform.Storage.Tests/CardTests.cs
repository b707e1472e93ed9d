using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Registration cards saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class CardTests(Database database)
{
    [Fact]
    public async Task CardIsRegisteredWithItsOrderNumberAndDocgroupDefaultsByAUserWithTheCardRightOnly()
    {
        // Both users work in the card 0.172.; only 172 holds RegDoc (the first card function)
        // there for the docgroup 0.172.1., which numbers its cards by the order number alone.
        await database.AddUserAsync(171, "1");
        await database.AddUserAsync(172, "1");
        await database.SeedAsync(db =>
        {
            var card171 = db.UserCards.Single(p => p.IsnLclassif == 171);
            db.SetDeletedState(card171);
            Database.Add<IUserCard>(db, p => { p.IsnLclassif = 171; p.Due = "0.172."; p.HomeCard = 1; });
            db.UserCards.Single(p => p.IsnLclassif == 172).Funclist = "1";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 172; p.DueCard = "0.172."; p.FuncNum = 1; p.Due = "0.172.1."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 172001; p.Due = "0.172."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 172"; p.ClassifName = "Card 172"; p.Deleted = 0; });
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = 172; p.Weight = 172; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 172002; p.Due = "0.172.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 172"; p.Shablon = "{2}"; p.DocnumberFlag = 1; p.AccessMode = 0; });
        });
        void Register(IDataContext db) => Database.Add<IDocRc>(db, p => { p.IsnDoc = -10001; p.DueDocgroup = "0.172.1."; p.DocDate = DateTime.Today; p.Specimen = "1"; p.Securlevel = 172; p.Annotat = "Order"; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 171, Register));
        Assert.Equal("NO_RIGHT", refused.GetCode());

        await Database.MutateAsync(database.BehindTheGate, 172, Register);
        await Database.MutateAsync(database.BehindTheGate, 172, Register);

        await using var scope = database.Provider.CreateAsyncScope();
        var cards = await scope.ServiceProvider.GetRequiredService<IDataContext>().DocRcs
            .Where(p => p.DueDocgroup == "0.172.1.").OrderBy(p => p.OrderNum).ToListAsync();
        // Numbered in turn; the kind and the access mode come from the docgroup, the year from the
        // date, the registering card from the current one, the number from the template.
        Assert.Equal(new long?[] { 1, 2 }, cards.Select(p => p.OrderNum));
        Assert.All(cards, p =>
        {
            Assert.Equal(3, p.KindDoc);
            Assert.Equal(0, p.AccessMode);
            Assert.Equal(DateTime.Today.Year, p.DocYear);
            Assert.Equal(172001, p.IsnCardReg);
            Assert.Equal(p.OrderNum.ToString(), p.FreeNum);
        });
    }

    [Fact]
    public async Task SignerOfARedirectedDepartmentSendsTheJournalToTheRedirectionList()
    {
        // User 1444 registers letters of the docgroup 0.1444.1. in the card 0.1444.; by its rules
        // the journal goes to the signers, and a signer of the departments of list 144421 sends it
        // to the departments of list 144422 instead.
        await database.AddUserAsync(1444, "1");
        await database.SeedAsync(db =>
        {
            db.UserCards.Single(p => p.IsnLclassif == 1444).Funclist = "101";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 1444; p.DueCard = "0.1444."; p.FuncNum = 3; p.Due = "0.1444.1."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 144401; p.Due = "0.1444."; p.DepartmentDue = "0.1444."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 1444"; p.ClassifName = "Card 1444"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 144411; p.Due = "0.1444.A."; p.IsNode = 0; p.ClassifName = "Signer 1444"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 144412; p.Due = "0.1444.B."; p.IsNode = 0; p.ClassifName = "Office 1444"; p.Deleted = 0; });
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = 1444; p.Weight = 1444; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 144402; p.Due = "0.1444.1."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 1444"; p.Shablon = "{2}"; p.DocnumberFlag = 1; p.AccessMode = 0; });
            foreach (var (id, value) in new[] { ("JOURNAL_FROM_WHO_W", "1"), ("JOURNAL_WHO_REDIRECTION_W", "144421"), ("JOURNAL_WHERE_REDIRECTION_W", "144422"), ("JOURNAL_PARM_W", "0"), ("SPECIMEN", "1") })
                Database.Add<IDocDefaultValue>(db, p => { p.IsnDocgroup = 144402; p.DefaultId = id; p.Value = value; });
            Database.Add<IUserLists>(db, p => { p.IsnList = 144421; p.IsnLclassif = 1444; });
            Database.Add<IUserLists>(db, p => { p.IsnList = 144422; p.IsnLclassif = 1444; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 144403; p.KindDoc = 1; p.DueDocgroup = "0.1444.1."; p.DocDate = new DateTime(2026, 12, 4); p.Specimen = "1"; p.Securlevel = 1444; p.IsnDelivery = 0; p.IsnCardReg = 144401; p.AccessMode = 0; p.EDocument = 0; p.IsnDocvid = 0; p.DocYear = 2026; p.OrderNum = 144403; p.FreeNum = "144403"; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 1444; p.IsnDoc = 144403; });
            Database.Add<IRefCorresp>(db, p => { p.IsnRefCorresp = 144404; p.IsnDocInp = 144403; p.CorrespKind = 1; p.CorrespDate = new DateTime(2026, 12, 1); });
            Database.Add<IDocWho>(db, p => { p.IsnDocWho = 144405; p.IsnDoc = 144403; p.DuePerson = "0.1444.A."; p.Ordernum = 1; });
        });
        await database.SeedAsync(db => db.Database.ExecuteSqlInterpolated($"INSERT INTO list_items (isn_list, weight, ref_isn) VALUES ({144421L}, {1L}, {144411L}), ({144422L}, {1L}, {144412L})"));

        // The stored letter is saved in the registration mode, as the host registers a draft.
        await using (var scope = database.BehindTheGate.CreateAsyncScope())
        {
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("1444");
            context.AddArgument(new CustomArgumentRcSaveMode { rcSaveMode = CustomArgumentRcSaveMode.RC_SAVE_MODE_REGISTR });
            ((IDataContext)context.Db).DocRcs.Single(p => p.IsnDoc == 144403).Note = "Registered";
            await scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context);
        }

        await using var read = database.Provider.CreateAsyncScope();
        var journal = await read.ServiceProvider.GetRequiredService<IDataContext>().Journals
            .Where(p => p.IsnDoc == 144403).Select(p => p.DueAdresat).ToListAsync();
        Assert.Equal(["0.1444.B."], journal);
    }

    [Fact]
    public async Task OrderMovedInRegistrationToALettersDocgroupBecomesALetterAndIsQueuedAsANewCard()
    {
        // User 6000 registers and edits (RegDoc, EditRc) in the card 0.6000. the cards of the
        // orders 0.6000.1. (kind 3) and of the letters 0.6000.2. (kind 1); the order 6000003 has
        // a sender, as a letter needs; subscription 6000009 takes the queue's events.
        await database.AddUserAsync(6000, "1");
        await database.SeedAsync(db =>
        {
            db.UserCards.Single(p => p.IsnLclassif == 6000).Funclist = "101";
            foreach (var func in new long[] { 1, 3 })
                Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 6000; p.DueCard = "0.6000."; p.FuncNum = func; p.Due = "0.6000."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 6000001; p.Due = "0.6000."; p.DepartmentDue = "0.6000."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 6000"; p.ClassifName = "Card 6000"; p.Deleted = 0; });
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = 6000; p.Weight = 6000; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 6000002; p.Due = "0.6000.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 6000"; p.Shablon = "{2}"; p.DocnumberFlag = 1; p.AccessMode = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 6000004; p.Due = "0.6000.2."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 6000"; p.Shablon = "{2}"; p.DocnumberFlag = 1; p.AccessMode = 0; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 6000003; p.KindDoc = 3; p.DueDocgroup = "0.6000.1."; p.DocDate = new DateTime(2026, 12, 4); p.Specimen = "1"; p.Securlevel = 6000; p.IsnDelivery = 0; p.IsnCardReg = 6000001; p.AccessMode = 0; p.EDocument = 0; p.IsnDocvid = 0; p.DocYear = 2026; p.OrderNum = 6000003; p.FreeNum = "6000003"; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 6000; p.IsnDoc = 6000003; });
            Database.Add<IRefCorresp>(db, p => { p.IsnRefCorresp = 6000005; p.IsnDocInp = 6000003; p.CorrespKind = CorrespKind.Output; p.CorrespDate = new DateTime(2026, 12, 1); });
            Database.Add<IEvntSubscription>(db, p => p.IsnSubscription = 6000009);
        });
        // The queue writer reads the subscriptions as a whole table of the shared cache: the entry
        // is dropped before and after, so that it holds the row seeded here only while it lives.
        var subscriptionsKey = $"Table:{typeof(IDataContext).FullName}:{typeof(IEvntSubscription).FullName}";
        var appCache = database.BehindTheGate.GetRequiredService<IAppCache>();
        appCache.Remove(subscriptionsKey);
        List<string> queued = null;
        try
        {
            // Saved in the registration mode, the card moves to the letters (before the registry
            // of objects named the card's table, the queue's flush failed).
            await Database.MutateAsync(database.BehindTheGate, 6000,
                db => db.DocRcs.Single(p => p.IsnDoc == 6000003).DueDocgroup = "0.6000.2.",
                prepare: context => context.AddArgument(new CustomArgumentRcSaveMode { rcSaveMode = CustomArgumentRcSaveMode.RC_SAVE_MODE_REGISTR }));
        }
        finally
        {
            // The card's queue rows and the subscription are read and removed.
            await database.SeedAsync(db =>
            {
                queued = db.Database.SqlQuery<string>($"SELECT concat_ws('|', kind_event, kind_object, flags) AS \"Value\" FROM evnt_queue_item WHERE object_id = {"ISN#6000003"} AND isn_subscription = {6000009L}").ToList();
                db.Database.ExecuteSqlInterpolated($"DELETE FROM evnt_queue_item WHERE object_id = {"ISN#6000003"}");
                db.Database.ExecuteSqlInterpolated($"DELETE FROM evnt_subscription WHERE isn_subscription = {6000009L}");
            });
            appCache.Remove(subscriptionsKey);
        }

        await using var scope = database.Provider.CreateAsyncScope();
        var card = await scope.ServiceProvider.GetRequiredService<IDataContext>().DocRcs.AsNoTracking().SingleAsync(p => p.IsnDoc == 6000003);
        Assert.Equal(("0.6000.2.", (long?)1), (card.DueDocgroup, card.KindDoc));
        // Queued as a new card (event 0) of the registry's card object (4).
        Assert.Equal(["0|4|,I_DOC_RC_,"], queued);
    }
}

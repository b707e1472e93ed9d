using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The sends of a registration card saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class CardSendTests(Database database)
{
    [Fact]
    public async Task DatedInnerSendOfACopyGetsItsRegistryAndJournalRowAndNeedsTheMarkSendRight()
    {
        // User 291 reads the card and holds, for its docgroup in his home card, the edit (3), the
        // forward (5) and the mark-send (11) rights; user 292 reads it and holds only the edit right.
        await database.AddUserAsync(291, "0");
        await database.AddUserAsync(292, "0");
        await database.SeedAsync(db =>
        {
            db.UserCards.Single(p => p.IsnLclassif == 291).Funclist = "00101000001";
            db.UserCards.Single(p => p.IsnLclassif == 292).Funclist = "001";
            foreach (var funcNum in new long[] { 3, 5, 11 })
                Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 291; p.DueCard = "0.291."; p.FuncNum = funcNum; p.Due = "0.291.1."; p.Allowed = 1; });
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 292; p.DueCard = "0.292."; p.FuncNum = 3; p.Due = "0.291.1."; p.Allowed = 1; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 29105; p.Due = "0.291.1."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 291"; p.IsCopycount = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 291000; p.Due = "0.291."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 291"; p.ClassifName = "Card 291"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 291001; p.Due = "0.291.5."; p.IsNode = 1; p.ClassifName = "Office 291"; p.Deleted = 0; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 29101; p.KindDoc = 1; p.DueDocgroup = "0.291.1."; p.FreeNum = "291/1"; p.DocDate = new DateTime(2026, 12, 1); p.Specimen = "1"; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 291; p.IsnDoc = 29101; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 292; p.IsnDoc = 29101; });
        });
        void Send(IDataContext db) => Database.Add<IRefSend>(db, p =>
        {
            p.IsnRefSend = -10001; p.IsnRefDoc = 29101; p.KindDoc = 1; p.DueDep = "0.291.5.";
            p.SendDate = new DateTime(2026, 12, 2, 10, 30, 45); p.FlagOriginal = 0; p.Consists = "1/1";
        });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 292, Send));
        Assert.Equal("NO_RIGHT_DOUBLE", refused.GetCode());

        await Database.MutateAsync(database.BehindTheGate, 291, Send);

        await using var scope = database.Provider.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        var send = await db.AsQueryable<IRefSend>().SingleAsync(p => p.IsnRefDoc == 29101);
        Assert.True(send.IsnRefSend > 0);
        // An inner send is of the department-to-department kind, in the inner registry (-2), and
        // is dated to the minute.
        Assert.Equal(SendingType.DepToDepOut, send.SendingType);
        Assert.Equal(-2, send.IsnReestr);
        Assert.Equal(new DateTime(2026, 12, 2, 10, 30, 0), send.SendDate);
        // The dated inner send of a numbered copy is journaled for its department as an exemplar
        // copy of the original 1.
        var journal = await db.AsQueryable<IJournal>().SingleAsync(p => p.IsnDoc == 29101);
        Assert.Equal(JournalRecType.Interior, journal.RecType);
        Assert.Equal("0.291.5.", journal.DueAdresat);
        Assert.Equal((long)OrigFlagType.ExemplarCopy, journal.OrigFlag);
        Assert.Equal("1/1", journal.CopyName);
        Assert.Equal(1, journal.OriginalNum);
    }
}

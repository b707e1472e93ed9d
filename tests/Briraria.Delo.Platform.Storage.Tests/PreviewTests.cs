using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Preview;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Preview documents: the task passport of a project, built by the module's builder as the host
/// resolves it.
/// </summary>
[Collection(nameof(Database))]
public class PreviewTests(Database database)
{
    [Fact]
    public async Task PassportOfAProjectHoldsTheNumberAndDateOfTheLinkedCardItsSignerAndSummary()
    {
        // The user 271 registers a card in the docgroup 0.271.1. (numbered by its order number)
        // through the pipeline behind the licence gate.
        await database.AddUserAsync(271, "1");
        await database.SeedAsync(db =>
        {
            db.UserCards.Single(p => p.IsnLclassif == 271).Funclist = "1";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 271; p.DueCard = "0.271."; p.FuncNum = 1; p.Due = "0.271.1."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 271001; p.Due = "0.271."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 271"; p.ClassifName = "Card 271"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 271003; p.Due = "0.271.2."; p.IsNode = 0; p.IsnHighNode = 271001; p.ClassifName = "Head 271"; p.Surname = "Head 271"; p.Duty = "Director"; p.Deleted = 0; });
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = 271; p.Weight = 271; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 271002; p.Due = "0.271.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 271"; p.Shablon = "{2}"; p.DocnumberFlag = 1; p.AccessMode = 0; });
        });
        var date = new DateTime(2026, 3, 5);
        await Database.MutateAsync(database.BehindTheGate, 271, db => Database.Add<IDocRc>(db, p => { p.IsnDoc = -10001; p.DueDocgroup = "0.271.1."; p.DocDate = date; p.Specimen = "1"; p.Securlevel = 271; p.Annotat = "Order"; }));

        long linked;
        await using (var seedScope = database.Provider.CreateAsyncScope())
        {
            var registered = await seedScope.ServiceProvider.GetRequiredService<IDataContext>().DocRcs.SingleAsync(p => p.DueDocgroup == "0.271.1.");
            Assert.Equal("1", registered.FreeNum);
            linked = registered.IsnDoc.Value;
        }

        // A project of the docgroup links to it (a project's link, kind 7) and is to be signed by
        // the head of the department; an endorsement visa of another person is no signature.
        await database.SeedAsync(db =>
        {
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 271010; p.DueDocgroup = "0.271.1."; p.Annotat = "Reply to the order"; });
            Database.Add<IRefLink>(db, p => { p.IsnRefLink = 271011; p.IsnRefDoc = 271010; p.KindDoc = 7; p.IsnLinkedDoc = linked; p.KindLinkedDoc = 3; p.Ordernum = 1; });
            Database.Add<IPrjVisaSign>(db, p => { p.IsnPrjVisaSign = 271012; p.IsnPrj = 271010; p.DuePerson = "0.271.2."; p.Kind = VisaSignKind.Signing; p.Weight = 1; });
            Database.Add<IPrjVisaSign>(db, p => { p.IsnPrjVisaSign = 271013; p.IsnPrj = 271010; p.DuePerson = "0.271."; p.Kind = VisaSignKind.Visa; p.Weight = 2; });
        });

        await using var scope = database.Provider.CreateAsyncScope();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateQueryContextAsync<IPrjRc>("271");
        scope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(context);
        var project = await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.SingleAsync(p => p.IsnPrj == 271010);

        var passport = await scope.ServiceProvider.GetRequiredService<IPassportBuilder<IPrjRc>>().GetNewTaskPassportAsync(project);

        Assert.Equal("Reply to the order", passport.ANNOTATION);
        // The format "{1: dd.MM.yyyy}" keeps the space after its colon.
        Assert.Equal("№ 1 от  05.03.2026", passport.REFNUMDATE);
        var signer = Assert.Single(passport.SIGNERLIST);
        Assert.Equal("0.271.2.", signer.SIGNERDUE);
        Assert.Equal("Director", signer.SIGNERPOST);
        Assert.Empty(passport.SIGNERDATELIST);
    }
}

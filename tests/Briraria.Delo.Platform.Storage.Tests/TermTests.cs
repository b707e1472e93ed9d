/*
 * Checks execution terms counted by the working calendar, the departments a chief leads, and
 * resolution templates picked by department. Terms come from an organization's TermExec and
 * TermExecType, looked up from the nearest organization with a term upward, or from a docgroup's
 * default values. Calls go through DataContextHelperService, which WithHelperAsync initializes
 * with a query context before each read. Dates are worked from fixed days: Tuesday 1 December 2026
 * for new letters, Friday 7 March 2031 with Monday 10 March as a holiday.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Terms of execution counted by the working calendar from an organization's or a docgroup's
/// default term, and the departments of a chief.
/// </summary>
[Collection(nameof(Database))]
public class TermTests(Database database)
{
    /// <summary>
    /// Creates a scope, initializes the helper with a query context for IDepartment as the given
    /// user ("0" by default) and then runs the read; the helper must be initialized before use.
    /// </summary>
    private async Task<T> WithHelperAsync<T>(Func<DataContextHelperService, Task<T>> read, string userId = "0")
    {
        await using var scope = database.Provider.CreateAsyncScope();
        var helper = scope.ServiceProvider.GetRequiredService<DataContextHelperService>();
        helper.Init(await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateQueryContextAsync<IDepartment>(userId));
        return await read(helper);
    }

    [Fact]
    public async Task NewLetterTakesItsSendersOrganizationTermElseTheDocgroupDaysFromTheSendersDate()
    {
        // The sender 0.231.7. gives no term itself; its parent 0.231. gives five working days.
        // The sender 0.232. gives none, so the docgroup's ten days count from its letter's date.
        await database.AddUserAsync(231, "1");
        await database.SeedAsync(db =>
        {
            // User 231's card function list is set to "101".
            db.UserCards.Single(p => p.IsnLclassif == 231).Funclist = "101";
            // Functions 1 and 3 are allowed for card 0.231. on docgroup 0.231.1., where the
            // letters are registered.
            foreach (var funcNum in new[] { 1L, 3L })
                Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 231; p.DueCard = "0.231."; p.FuncNum = funcNum; p.Due = "0.231.1."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 23101; p.Due = "0.231."; p.DepartmentDue = "0.231."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 231"; p.ClassifName = "Card 231"; p.Deleted = 0; });
            // Security level 231 exists for the letters' Securlevel.
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = 231; p.Weight = 231; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 23102; p.Due = "0.231.1."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 231"; p.Shablon = "{2}"; p.DocnumberFlag = 1; p.AccessMode = 0; });
            // The docgroup's default term is TERM_EXEC_W "10", the ten days that count when no
            // organization gives a term.
            Database.Add<IDocDefaultValue>(db, p => { p.IsnDocgroup = 23102; p.DefaultId = "TERM_EXEC_W"; p.Value = "10"; });
            // The ministry 0.231. gives five working days; the office 0.231.7. below it and the
            // firm 0.232. give no term.
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 23110; p.Due = "0.231."; p.IsNode = 0; p.TermExec = 5; p.TermExecType = TermExecType.WorkingTerm; p.ClassifName = "Ministry 231"; p.Deleted = 0; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 23111; p.Due = "0.231.7."; p.IsnHighNode = 23110; p.IsNode = 1; p.ClassifName = "Office 231"; p.Deleted = 0; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 23112; p.Due = "0.232."; p.IsNode = 1; p.ClassifName = "Firm 232"; p.Deleted = 0; });
        });

        // Each letter is registered new with its sender, both dated Tuesday 1 December 2026.
        foreach (var dueOrganiz in new[] { "0.231.7.", "0.232." })
            await Database.MutateAsync(database.BehindTheGate, 231, db =>
            {
                // Annotat carries the sender's due so that each letter can be found by it after
                // the save.
                var letter = Database.Add<IDocRc>(db, p => { p.IsnDoc = -10001; p.DueDocgroup = "0.231.1."; p.DocDate = new DateTime(2026, 12, 1); p.Specimen = "1"; p.Securlevel = 231; p.IsnDelivery = 0; p.EDocument = 0; p.IsnDocvid = 0; p.Annotat = dueOrganiz; });
                Database.Add<IRefCorresp>(db, p => { p.IsnRefCorresp = -10002; p.DocRc = letter; p.CorrespKind = 1; p.DueOrganiz = dueOrganiz; p.CorrespDate = new DateTime(2026, 12, 1); });
            });

        await using var read = database.Provider.CreateAsyncScope();
        // Letters are keyed by Annotat, the sender due each was saved with.
        var planDates = await read.ServiceProvider.GetRequiredService<IDataContext>().DocRcs.AsNoTracking()
            .Where(p => p.DueDocgroup == "0.231.1.").ToDictionaryAsync(p => p.Annotat, p => p.PlanDate);
        // Five working days of the parent organization; ten calendar days of the docgroup.
        Assert.Equal(new DateTime(2026, 12, 8), planDates["0.231.7."]);
        // From Tuesday 1 December: five working days are 2, 3, 4, 7 and 8 December; ten calendar
        // days give 11 December.
        Assert.Equal(new DateTime(2026, 12, 11), planDates["0.232."]);
    }

    [Fact]
    public async Task OrganizationTermIsTheNearestGivenOneInWorkingDaysOfTheCalendarOrInCalendarDaysOffADayOff()
    {
        // Friday 7 March 2031, 10:00; Monday 10 March is a holiday of the calendar.
        var friday = new DateTime(2031, 3, 7, 10, 0, 0);
        await database.SeedAsync(db =>
        {
            // 10 March 2031 is marked as a weekend day, so it counts as a holiday in the terms
            // below.
            Database.Add<ICalendarCl>(db, p => { p.DateCalendar = new DateTime(2031, 3, 10); p.DateType = CalendarDateType.Weekend; });
            // The parent 0.233. gives nine working days; its children 1 to 6 give their own terms,
            // 5 gives zero and 6 none.
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 23300; p.Due = "0.233."; p.IsNode = 0; p.TermExec = 9; p.TermExecType = TermExecType.WorkingTerm; p.Deleted = 0; });
            foreach (var (n, term, type) in new (long, long?, TermExecType?)[]
                {
                    (1, 3, TermExecType.WorkingTerm), (2, 3, TermExecType.EndDayBefore), (3, 3, TermExecType.EndHoliday),
                    (4, 6, TermExecType.EndDayBefore), (5, 0, TermExecType.WorkingTerm), (6, null, null),
                })
                Database.Add<IOrganizCl>(db, p => { p.IsnNode = 23300 + n; p.Due = $"0.233.{n}."; p.IsnHighNode = 23300; p.IsNode = 1; p.TermExec = term; p.TermExecType = type; p.Deleted = 0; });
        });
        // The calendar entry for 10 March is invalidated after seeding so the helper sees the new
        // day off.
        database.Invalidate(nameof(ICalendarCl), new DateTime(2031, 3, 10));

        var dates = await WithHelperAsync(async helper =>
        {
            var result = new Dictionary<string, DateTime?>();
            // "0.233.6.9." has no row of its own and falls to the parent's nine working days:
            // skipping the 8th, 9th and 10th gives 11 to 14 and 17 to 21 March, so the 21st;
            // "0.239." has no organization at all.
            foreach (var due in new[] { "0.233.1.", "0.233.2.", "0.233.3.", "0.233.4.", "0.233.5.", "0.233.6.9.", "0.239." })
                result[due] = await helper.GetDateByOrganiz(due, friday);
            return result;
        });

        // Three working days pass over the weekend and the holiday.
        Assert.Equal(new DateTime(2031, 3, 13, 10, 0, 0), dates["0.233.1."]);
        // Three calendar days end on the holiday: at the end of the working day before it, or on
        // the working day after it.
        Assert.Equal(new DateTime(2031, 3, 7, 23, 59, 59), dates["0.233.2."]);
        // Three calendar days from Friday 7 end on Monday 10, the holiday; EndHoliday moves to
        // Tuesday 11, and the three working days of child 1 are 11, 12 and 13, so the 13th.
        Assert.Equal(new DateTime(2031, 3, 11, 10, 0, 0), dates["0.233.3."]);
        // Six calendar days reach Thursday 13, a working day, so EndDayBefore leaves it unchanged.
        Assert.Equal(new DateTime(2031, 3, 13, 10, 0, 0), dates["0.233.4."]);
        // A zero term of the nearest organization gives none, though its parent gives one.
        Assert.Null(dates["0.233.5."]);
        // An organization without a term takes its nearest ancestor's: nine working days.
        Assert.Equal(new DateTime(2031, 3, 21, 10, 0, 0), dates["0.233.6.9."]);
        Assert.Null(dates["0.239."]);

        // No working days added to a UTC time give that time as it was.
        var utc = new DateTime(2031, 3, 7, 10, 0, 0, DateTimeKind.Utc);
        // Adding zero working days to a UTC time is expected to keep both the value and
        // DateTimeKind.Utc.
        var unmoved = await WithHelperAsync(async helper => (await helper.GetCalendarAsync()).AddWorkingDays(utc, 0));
        Assert.Equal((utc, DateTimeKind.Utc), (unmoved, unmoved.Kind));
    }

    [Fact]
    public async Task DocgroupTermNeedsBothItsDaysAndItsKind()
    {
        var friday = new DateTime(2031, 3, 7, 10, 0, 0);
        await database.SeedAsync(db =>
        {
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 23401; p.Due = "0.234.1."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 234"; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 23402; p.Due = "0.234.2."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 234/2"; });
            // Docgroup 23401 gives both TERM_EXEC "2" and TERM_EXEC_TYPE "1"; 23402 gives only the
            // days and so is expected to give no date.
            Database.Add<IDocDefaultValue>(db, p => { p.IsnDocgroup = 23401; p.DefaultId = "TERM_EXEC"; p.Value = "2"; });
            Database.Add<IDocDefaultValue>(db, p => { p.IsnDocgroup = 23401; p.DefaultId = "TERM_EXEC_TYPE"; p.Value = "1"; });
            Database.Add<IDocDefaultValue>(db, p => { p.IsnDocgroup = 23402; p.DefaultId = "TERM_EXEC"; p.Value = "2"; });
        });

        var (byDays, noKind) = await WithHelperAsync(async helper =>
            (await helper.GetDateByDocgroup("0.234.1.", friday), await helper.GetDateByDocgroup("0.234.2.", friday)));

        // Two calendar days end on Sunday, so at the end of Friday.
        Assert.Equal(new DateTime(2031, 3, 7, 23, 59, 59), byDays);
        Assert.Null(noKind);
    }

    [Fact]
    public async Task ChiefGetsTheDepartmentsOfTheRightOfTheLeadsCodeOrBelowIt()
    {
        // The right whose departments the chief is expected to lead.
        var right = AbsoluteRightDelo.ExecResolution;
        await database.AddUserAsync(235, "0");
        await database.SeedAsync(db =>
        {
            // Expected: 1 (code 02.03.03.) and 3 (below it) are returned; 2 has another code, 4 is
            // deleted, 5 lacks the right and 6 has no code.
            foreach (var (n, dueExt, deleted, held) in new[]
                {
                    (1, "02.03.03.", 0L, true), (2, "07.01.02.", 0L, true), (3, "02.03.03.01.", 0L, true),
                    (4, "02.03.03.", 1L, true), (5, "02.03.03.", 0L, false), (6, null, 0L, true),
                })
            {
                Database.Add<IDepartment>(db, p => { p.IsnNode = 23500 + n; p.Due = $"0.235.{n}."; p.DueExt = dueExt; p.IsNode = 1; p.ClassifName = $"Chief 235/{n}"; p.Deleted = deleted; });
                if (held)
                    Database.Add<IUserDep>(db, p => { p.IsnLclassif = 235; p.FuncNum = (long)right; p.Due = $"0.235.{n}."; p.Deep = 0; p.Allowed = 1; });
            }
        });

        // Run as user 235, who holds the right on departments 1, 2, 3, 4 and 6.
        var leads = await WithHelperAsync(helper => right.GetDepartmentForChief(helper), "235");

        Assert.Equal(["0.235.1.", "0.235.3."], leads.Select(p => p.Due).Order());
    }

    [Fact]
    public async Task ResolutionTemplateIsTheNearestDepartmentsOneOfItsKind()
    {
        await database.SeedAsync(db =>
        {
            foreach (var (isn, name, due, kind) in new[]
                {
                    (23601L, "Agreed 236", "0.", 0L), (23602L, "Agreed 236", "0.236.", 0L), (23603L, "Agreed 236", "0.236.1.", 1L),
                    (23604L, "Agreed 236", "0.237.", 0L), (23605L, "Refused 236", "0.236.1.", 0L),
                })
                Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = isn; p.NameTemplate = name; p.DepartmentDue = due; p.KindTemplate = kind; });
        });

        var found = await WithHelperAsync(async helper => new[]
        {
            await helper.GetDocTemplateResolutionAsync("Agreed 236", "0.236.1.2."),
            await helper.GetDocTemplateResolutionAsync("Agreed 236", "0.236.1.2.", isResource: true),
            await helper.GetDocTemplateResolutionAsync("Agreed 236", null),
            await helper.GetDocTemplateResolutionAsync("Refused 236", "0.236.2."),
        });

        // For 0.236.1.2. the nearest kind 0 template is 0.236. (23602), since 0.236.1. is kind 1;
        // isResource picks that kind 1 one (23603); no department gives the root 23601; "Refused
        // 236" of 0.236.1. does not cover 0.236.2., so null.
        Assert.Equal(new long?[] { 23602, 23603, 23601, null }, found.Select(p => p?.IsnTemplate));
    }

    [Fact]
    public async Task ResolutionTemplatesOfACategoryAreThoseOfItsNumberAndKindForTheDepartmentOncePerNameAndPlace()
    {
        await database.SeedAsync(db =>
        {
            foreach (var (isn, name, due, kind) in new[]
                {
                    (23701L, "1.Agreed 237", "0.238.", 0L), (23702L, "1.Agreed 237", "0.238.", 0L), (23703L, "1.Refused 237", "0.238.5.", 0L),
                    (23704L, "2.Done 237", "0.238.", 0L), (23705L, "1.Secret 237", "0.238.", 1L), (23706L, "1.Other 237", "0.239.", 0L),
                })
                Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = isn; p.NameTemplate = name; p.DepartmentDue = due; p.KindTemplate = kind; });
        });

        // The category argument is passed as it stands; the department 0.238.5.1. lies under
        // 0.238. and 0.238.5.
        var templates = await WithHelperAsync(helper => helper.GetDocTemplatesForResolutionAsync("Резолюция", "0.238.5.1."));

        // Expected: the "1." names of kind 0 from 0.238. and 0.238.5., with the two "1.Agreed 237"
        // rows of one place counted once; "2.Done", the kind 1 "1.Secret" and the 0.239. row are
        // left out.
        Assert.Equal(["1.Agreed 237", "1.Refused 237"], templates.Select(p => p.NameTemplate).Order());
    }
}

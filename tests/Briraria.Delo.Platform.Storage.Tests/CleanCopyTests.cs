using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Preview;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Writer;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Preview documents: the clean copy of a project's main file, filled from the project's passport
/// and stamp by the module's creator as the host resolves it.
/// </summary>
[Collection(nameof(Database))]
public class CleanCopyTests(Database database)
{
    /// <summary>The absolute rights with ExecProject (position 32) only.</summary>
    private static readonly string ExecProjectRights = new string('0', 31) + "1";

    /// <summary>
    /// A project of the user of the given id (ids based on id * 100) whose main file is a .docx
    /// with the bookmarks of the summary and the stamp, a PDF beside it that is no main file, and a stamp of the
    /// docgroup. With executor the user works with the project as its executor; else the user
    /// only reads it. Without mainFile the project has no files, and its docgroup's main file
    /// template is that .docx (ids based on key when given).
    /// </summary>
    private async Task SeedProjectAsync(long id, bool executor, bool mainFile = true, long? key = null)
    {
        await database.AddUserAsync(id, ExecProjectRights);
        var b = key ?? id * 100;
        await database.SeedAsync(db =>
        {
            db.UserCls.Single(p => p.IsnLclassif == id).DueDep = $"0.{id}.1.";
            Database.Add<IDepartment>(db, p => { p.Due = $"0.{id}.1."; p.IsnNode = b + 1; p.Deleted = 0; p.ClassifName = $"Person {id}"; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = b; p.Due = $"0.{id}."; p.IsNode = 1; p.RcType = 3; p.ClassifName = $"Orders {id}"; });
            Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = b + 1; p.NameTemplate = $"stamp_corner_{id}.png"; p.Description = $"Orders {id}"; p.Filecontents = new Handle([8, 1]); });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = b + 1; p.IsnPrjBatch = b + 1; p.PrjVersion = 1; p.CurrentFlag = 1; p.DueDocgroup = $"0.{id}."; p.PrjDate = new DateTime(2026, 4, 1); p.Annotat = $"Reply {id}"; });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = id; p.IsnPrj = b + 1; });
            if (executor)
            {
                Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = b + 1; p.IsnPrj = b + 1; p.DuePerson = $"0.{id}.1."; p.IsExec = 1; p.Ordernum = 1; p.CanWorkWithPrj = 1; });
            }
            if (!mainFile)
            {
                Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = b + 2; p.NameTemplate = $"Reply {id}.docx"; p.Category = "Основной файл документа"; p.KindTemplate = 1; p.Filecontents = new Handle(Template()); });
                Database.Add<IPrjDefaultValue>(db, p => { p.IsnDocgroup = b; p.DefaultId = "FILE"; p.Value = (b + 2).ToString(); });
                return;
            }
            Database.Add<IRefFile>(db, p =>
            {
                p.IsnRefFile = b + 1; p.IsnObject = b + 1; p.IsnRefDoc = b + 1; p.KindDoc = 7; p.RefFileType = 4; p.IsnFileType = 1; p.IsnRefFileBatch = b + 1;
                p.Name = "Reply.docx"; p.Description = "Reply.docx"; p.Ordernum = 1; p.Contents = new Handle(Template());
            });
            Database.Add<IRefFile>(db, p =>
            {
                p.IsnRefFile = b + 2; p.IsnObject = b + 1; p.IsnRefDoc = b + 1; p.KindDoc = 7; p.RefFileType = 4; p.Name = "Annex.pdf"; p.Description = "Annex.pdf"; p.Ordernum = 2;
                p.Contents = new Handle([37, 80, 68, 70]);
            });
        });
    }

    /// <summary>A .docx of one paragraph that holds the bookmarks ANNOTATION and STAMP.</summary>
    private static byte[] Template()
    {
        using var stream = new MemoryStream();
        using (var document = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            document.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(
                new Run(new Text("Summary: ")), new BookmarkStart { Id = "1", Name = "ANNOTATION" }, new BookmarkEnd { Id = "1" },
                new BookmarkStart { Id = "2", Name = "STAMP" }, new BookmarkEnd { Id = "2" })));
        }
        return stream.ToArray();
    }

    private static string Text(Stream docx)
    {
        using var document = WordprocessingDocument.Open(docx, false);
        return document.MainDocumentPart.Document.Body.InnerText;
    }

    /// <summary>A PDF of one empty page.</summary>
    private static byte[] Pdf()
    {
        var builder = new PdfDocumentBuilder();
        builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
        return builder.Build();
    }

    [Fact]
    public async Task CleanCopyIsThePdfOfTheFilledMainFileWithTheAnnexesAndTakesThePlaceOfTheMainFile()
    {
        await SeedProjectAsync(481, executor: true);
        // An annex to be put into the clean copy (tagged "#сборка"); the other PDF is not.
        await database.SeedAsync(db => Database.Add<IRefFile>(db, p =>
        {
            p.IsnRefFile = 48103; p.IsnObject = 48101; p.IsnRefDoc = 48101; p.KindDoc = 7; p.RefFileType = 4; p.Name = "Scan.pdf"; p.Description = "Scan.pdf"; p.Ordernum = 3;
            p.Tag = "#сборка"; p.SendEnabled = 1; p.ApplyEds = 1; p.Contents = new Handle(Pdf());
        }));

        await using var scope = database.BehindTheGate.CreateAsyncScope();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("481");
        scope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(context);
        var db = (IDataContext)context.Db;
        var project = await db.PrjRcs.AsNoTracking().SingleAsync(p => p.IsnPrj == 48101);

        await scope.ServiceProvider.GetRequiredService<MainCleanCopyCreator>().FillAndCreateFromDraftAsync(project, context);

        var files = db.ChangeTracker.Entries<IRefFile>().Select(p => p.Entity).ToList();
        var copy = files.Single(p => p.Description == "Reply.pdf");
        Assert.Equal((48101L, 4L, 1L, 1L), (copy.IsnObject, copy.RefFileType, copy.IsnFileType, copy.Ordernum));
        using (var pdf = PdfDocument.Open(copy.Contents.Data))
        {
            // The summary filled in from the passport, then the annex's page.
            Assert.Equal(2, pdf.NumberOfPages);
            Assert.Contains("Summary: Reply 481", pdf.GetPage(1).Text);
        }
        var main = files.Single(p => p.IsnRefFile == 48101);
        Assert.Equal((3L, 0L, 0L, 1L), (main.IsnFileType, main.SendEnabled, main.ApplyEds, main.IsHidden));
        var annex = files.Single(p => p.IsnRefFile == 48103);
        Assert.Equal((0L, 0L, 1L), (annex.SendEnabled, annex.ApplyEds, annex.IsHidden));
        Assert.DoesNotContain(files, p => p.IsnRefFile == 48102);

        await using var check = database.Provider.CreateAsyncScope();
        var stored = check.ServiceProvider.GetRequiredService<IDataContext>().RefFiles.Where(p => p.IsnObject == 48101);
        Assert.True(await stored.AnyAsync(p => p.Description == "Reply.pdf" && p.IsnRefFile > 0));
        Assert.Equal(3L, (await stored.SingleAsync(p => p.IsnRefFile == 48101)).IsnFileType);
    }

    [Fact]
    public async Task MainFileAddedFromTheDocgroupsTemplateIsAddedOnceAndItsCleanCopyAskedTwice()
    {
        await SeedProjectAsync(5510, executor: true, mainFile: false, key: 5501000);

        // Each call in an operation of its own, as the host makes them.
        async Task<T> CallAsync<T>(Func<MainCleanCopyCreator, IDataContext, MutationContext, Task<T>> call)
        {
            await using var scope = database.BehindTheGate.CreateAsyncScope();
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("5510");
            scope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(context);
            return await call(scope.ServiceProvider.GetRequiredService<MainCleanCopyCreator>(), (IDataContext)context.Db, context);
        }

        var main = await CallAsync((creator, _, context) => creator.AddMainFileAsync(5501001, null, null, "0.5510.1.", context));
        Assert.Equal(("Reply 5510.docx", "Reply 5510.docx", main.IsnRefFile, 1L), (main.Name, main.Description, main.IsnRefFileBatch, main.IsnFileType));
        // A second main file is not added.
        Assert.Null(await CallAsync((creator, _, context) => creator.AddMainFileAsync(5501001, null, null, "0.5510.1.", context)));

        // The second time the main file is the clean copy, which is left as it is.
        foreach (var _ in new[] { 1, 2 })
        {
            await CallAsync(async (creator, db, context) =>
            {
                await creator.FillAndCreateFromDraftAsync(await db.PrjRcs.AsNoTracking().SingleAsync(p => p.IsnPrj == 5501001), context);
                return 0;
            });
        }

        await using var check = database.Provider.CreateAsyncScope();
        var stored = await check.ServiceProvider.GetRequiredService<IDataContext>().RefFiles.Where(p => p.IsnObject == 5501001).OrderBy(p => p.IsnFileType).ToListAsync();
        Assert.Equal([("Reply 5510.pdf", "Reply 5510.pdf", 1L), ("Reply 5510.docx", "Reply 5510.docx", 3L)], stored.Select(p => (p.Name, p.Description, p.IsnFileType)));
    }

    [Fact]
    public async Task FilledMainFileIsPreviewedByAReaderButPreparedOnlyByWhoMayEditItsContents()
    {
        await SeedProjectAsync(482, executor: false);

        await using var scope = database.BehindTheGate.CreateAsyncScope();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("482");
        scope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(context);
        var creator = scope.ServiceProvider.GetRequiredService<MainCleanCopyCreator>();

        var (stream, description) = await creator.PreviewDocxFromDraftAsync(48201, context);
        using (stream)
        {
            Assert.Equal("Reply.docx", description);
            Assert.Equal("Summary: Reply 482", Text(stream));
        }

        // Only a reader of the project, not its executor: the filled copy is not made as a file.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => creator.PrepareDocxFromDraftAsync(48201, context));
        Assert.Equal("TASK_0", refused.GetCode());
        Assert.DoesNotContain(((IDataContext)context.Db).ChangeTracker.Entries<IRefFile>(), p => p.State == EntityState.Added);

        // Its executor gets the filled copy, with the docgroup's stamp, as a new file in the main
        // file's batch, saved.
        await SeedProjectAsync(483, executor: true);
        await using var executorScope = database.BehindTheGate.CreateAsyncScope();
        var executorContext = await executorScope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("483");
        executorScope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(executorContext);
        await executorScope.ServiceProvider.GetRequiredService<MainCleanCopyCreator>().PrepareDocxFromDraftAsync(48301, executorContext);
        var copy = ((IDataContext)executorContext.Db).ChangeTracker.Entries<IRefFile>().Single(p => p.Entity.IsnRefFileBatch == 48301 && p.Entity.IsnRefFile != 48301).Entity;
        Assert.True(copy.IsnRefFile > 0);
        Assert.Equal(("Reply.docx", 48301L, 48301L, 4L), (copy.Description, copy.IsnObject, copy.IsnRefFileBatch, copy.RefFileType));
        Assert.Equal("Summary: Reply 483", Text(new MemoryStream(copy.Contents.Data)));
        using var filled = WordprocessingDocument.Open(new MemoryStream(copy.Contents.Data), false);
        using var stamp = Assert.Single(filled.MainDocumentPart.ImageParts).GetStream();
        Assert.Equal(2, stamp.Length);
    }
}

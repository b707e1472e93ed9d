/*
 * Creates and converts the main file of a PrjRc or TempRc record. AddFileAsync builds a new main
 * file from the docgroup's default template, possibly swapping in a department-specific template,
 * sets its access list, and saves it as the first file of its own batch. PrepareDocxFromDraftAsync
 * and PreviewDocxFromDraftAsync fill the PrjRc's DOCX main file with passport data and a signer
 * stamp through PrepareToDocxAsync; the first saves the result as a new version and the second
 * returns the stream. FillAndCreateFromDraftAsync merges the filled DOCX with attachments
 * converted by GetPdfFromAttachFileAsync into one PDF, which becomes the main file while the
 * sources are hidden. All writes are staged on the shared data context and persisted by its
 * SaveChangesAsync calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Blob;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Module;
using Briraria.Platform.Logging;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using FileAccessMode = Briraria.Delo.Platform.Storage.Model.FileAccessMode;

namespace Briraria.Delo.Platform.Storage.Preview;

using Settings = Briraria.Platform.Converter.Module.Settings;

public class MainCleanCopyCreator
{
    /// <summary>
    /// Unit of work shared by every method: entities created, tracked or marked added here are
    /// persisted by the next SaveChangesAsync call.
    /// </summary>
    private readonly IDataContext _dataContext;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Binds a content source (template contents or a generated stream) to a file's Contents;
    /// callers keep generated streams open until after the save that follows.
    /// </summary>
    private readonly IHandleStreamAccessor _handleStreamAccessor;
    private readonly DataContextHelperService _dataContextHelper;
    private readonly IPassportBuilder<IPrjRc> _prjPassportBuilder;
    private readonly StampLoader _stampLoader;
    /// <summary>
    /// Opens a stored file's Contents as a readable stream; each caller disposes the stream it gets
    /// back.
    /// </summary>
    private readonly StreamWrapHelperService _streamWrapHelper;

    public MainCleanCopyCreator(
        IDataContext dataContext,
        IServiceProvider serviceProvider,
        DataContextHelperService dataContextHelper,
        IHandleStreamAccessor handleStreamAccessor,
        IPassportBuilder<IPrjRc> prjPassportBuilder,
        StampLoader stampLoader,
        StreamWrapHelperService streamWrapHelper)
    {
        this._dataContext = dataContext;
        this._serviceProvider = serviceProvider;
        this._dataContextHelper = dataContextHelper;
        this._handleStreamAccessor = handleStreamAccessor;
        this._prjPassportBuilder = prjPassportBuilder;
        this._stampLoader = stampLoader;
        _streamWrapHelper = streamWrapHelper;
    }

    /// <summary>
    /// Finds the PrjRc's DOCX main file. A file with IsnFileType 1 whose name matches
    /// MAIN_FILE_PDF_NEW takes precedence: it is returned only when returnIfPdf is true, and null
    /// is returned otherwise. Without such a file, the first type-1 file matching
    /// MAIN_FILE_DOCX_NEW is returned, or null if there is none.
    /// </summary>
    private static IRefFile GetOriginalFile(IEnumerable<IRefFile> allFiles, bool returnIfPdf = false)
    {
        var originalFile =
            allFiles.FirstOrDefault(rf => rf.IsnFileType == 1L && RefFileHelper.MAIN_FILE_PDF_NEW.IsMatch(rf.Name));
        if (originalFile is not null)
        {
            return returnIfPdf ? originalFile : null;
        }

        return allFiles.FirstOrDefault(rf =>
            rf.IsnFileType == 1L && RefFileHelper.MAIN_FILE_DOCX_NEW.IsMatch(rf.Name));
    }

    /// <summary>
    /// True when a type-1 file matches either the PDF or the DOCX main-file pattern, because
    /// returnIfPdf lets a PDF match through.
    /// </summary>
    private static bool CheckMainFileExists(IEnumerable<IRefFile> allFiles)
    {
        if (GetOriginalFile(allFiles, returnIfPdf: true) is not null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Forwards with withoutSave false and no duePerson, so the docgroup's template is used
    /// unchanged.
    /// </summary>
    [Obsolete("используйте метод с явной передачей DuePerson")]
    public Task<IRefFile> AddFileAsync(
        long? isnPrj,
        long? isnTempRc,
        string dueDocgroup,
        MutationContext context,
        long? securlevel = null,
        FileAccessMode? accessMode = null,
        IEnumerable<string> accessList = null,
        bool addMain = true) =>
        AddFileAsync(isnPrj, isnTempRc, dueDocgroup, false, context, securlevel, accessMode, accessList, addMain);

    /// <summary>
    /// Forwards with withoutSave false, so the file is always saved.
    /// </summary>
    public Task<IRefFile> AddFileAsync(
        long? isnPrj,
        long? isnTempRc,
        string dueDocgroup,
        string duePerson,
        MutationContext context,
        long? securlevel = null,
        FileAccessMode? accessMode = null,
        IEnumerable<string> accessList = null,
        bool addMain = true) =>
        AddFileAsync(isnPrj, isnTempRc, dueDocgroup, duePerson, false, context, securlevel, accessMode, accessList,
            addMain);

    /// <summary>
    /// Forwards with a null duePerson, so no department-specific template is looked up.
    /// </summary>
    public Task<IRefFile> AddFileAsync(
        long? isnPrj,
        long? isnTempRc,
        string dueDocgroup,
        bool withoutSave,
        MiddlewareContextBase context,
        long? securlevel = null,
        FileAccessMode? accessMode = null,
        IEnumerable<string> accessList = null,
        bool addMain = true) =>
        AddFileAsync(isnPrj, isnTempRc, dueDocgroup, null, withoutSave, context, securlevel, accessMode, accessList,
            addMain);

    /// <summary>
    /// Saves the file with addMain left at true and no duePerson.
    /// </summary>
    [Obsolete("используйте метод с явной передачей DuePerson")]
    public Task<IRefFile> AddMainFileAsync(
        long? isnPrj,
        long? isnTempRc,
        string dueDocgroup,
        MutationContext context,
        long? securlevel = null,
        FileAccessMode? accessMode = null,
        IEnumerable<string> accessList = null) =>
        AddFileAsync(
            isnPrj,
            isnTempRc,
            dueDocgroup,
            false,
            context,
            securlevel,
            accessMode,
            accessList);

    /// <summary>
    /// Saves the file; addMain keeps its default of true, so only a template in the main-file
    /// category produces a file.
    /// </summary>
    public Task<IRefFile> AddMainFileAsync(
        long? isnPrj,
        long? isnTempRc,
        string dueDocgroup,
        string duePerson,
        MutationContext context,
        long? securlevel = null,
        FileAccessMode? accessMode = null,
        IEnumerable<string> accessList = null) =>
        AddFileAsync(
            isnPrj,
            isnTempRc,
            dueDocgroup,
            duePerson,
            false,
            context,
            securlevel,
            accessMode,
            accessList);

    /// <summary>
    /// Returns the new file, or null when the owner already has a main file, the docgroup has no
    /// default template, the template is missing, or addMain rejects the template's category. With
    /// withoutSave, the file is only staged: it is not added to the context's saved set, and no
    /// batch key is assigned.
    /// </summary>
    public async Task<IRefFile> AddFileAsync(
        long? isnPrj,
        long? isnTempRc,
        string dueDocgroup,
        string duePerson,
        bool withoutSave,
        MiddlewareContextBase context,
        long? securlevel = null,
        FileAccessMode? accessMode = null,
        IEnumerable<string> accessList = null,
        bool addMain = true)
    {
        // withoutSave is allowed only for a PrjRc or for a file with no owner. The
        // non-short-circuit & still acts as a plain AND on these two bools.
        if (isnTempRc.HasValue & withoutSave)
        {
            throw new InvalidOperationException(
                "Cannot save in existing TempRc (withoutSave only in PrjRc) (AddMainFileAsync)");
        }

        // A file has exactly one owner, so passing both keys is an error.
        if (isnPrj.HasValue && isnTempRc.HasValue)
        {
            throw new InvalidOperationException("isnPrj and isnTempRc found (AddMainFileAsync)");
        }

        // Without a PrjRc to read the docgroup from, the caller must supply one.
        if (string.IsNullOrEmpty(dueDocgroup) && !isnPrj.HasValue)
        {
            throw new InvalidOperationException("dueDocgroup is null and isnPrj is null");
        }

        MutationContext mutationContext = null;
        // Saving requires a MutationContext. With withoutSave, any MiddlewareContextBase is
        // accepted and mutationContext stays null.
        if (!withoutSave)
        {
            if (context is not MutationContext originalMutationContext)
            {
                throw new InvalidOperationException("Cannot save not in MutationContext");
            }

            mutationContext = originalMutationContext;
        }

        ITempRc tempRcEntity = null;
        IPrjRc prjRcEntity = null;
        IEnumerable<IRefFile> allFilesInEntity = null;
        Docgroup docgroupEntity;
        // A PrjRc supplies its own DueDocgroup, so the dueDocgroup argument is ignored on this
        // path.
        if (isnPrj.HasValue)
        {
            prjRcEntity =
                await this._dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(isnPrj, context.CancellationToken);
            allFilesInEntity = await this._dataContextHelper.GetRefFileListAsync(
                prjRcEntity,
                "IsnPrj",
                4L,
                context.CancellationToken);
            if (CheckMainFileExists(allFilesInEntity))
            {
                return null;
            }

            docgroupEntity =
                await this._dataContextHelper.GetDocgroupAsync(prjRcEntity.DueDocgroup, context.CancellationToken);
        }
        else
        {
            // With neither key, no files are loaded, and allFilesInEntity stays null for the
            // demotion step further down.
            if (isnTempRc.HasValue)
            {
                tempRcEntity = await this._dataContextHelper.GetEntityByPrimaryKeyAsync<ITempRc>(isnTempRc, context.CancellationToken);
                allFilesInEntity = await this._dataContextHelper.GetRefFileListAsync(
                    tempRcEntity,
                    "IsnTempRc",
                    7L,
                    context.CancellationToken);
                if (CheckMainFileExists(allFilesInEntity))
                {
                    return null;
                }
            }

            docgroupEntity = await this._dataContextHelper.GetDocgroupAsync(dueDocgroup, context.CancellationToken);
        }

        var prjDefaultValues = docgroupEntity.PrjDefaultValues;
        // The docgroup's defaults name the template key. When no key is set, nothing is created.
        var refFileFile = prjDefaultValues.File();
        if (!refFileFile.HasValue)
        {
            return null;
        }

        var docTemplateEntity = await this._dataContextHelper
            .GetEntityByPrimaryKeyAsync<IDocTemplates>(refFileFile, context.CancellationToken);
        if (docTemplateEntity is null)
        {
            return null;
        }

        // When a person is given, a template in the same category and with the same name, whose
        // DepartmentDue prefixes duePerson, overrides the default.
        if (!string.IsNullOrEmpty(duePerson) &&
            docTemplateEntity.Category == "Основной файл документа")
        {
            // The LIKE pattern DepartmentDue + "%" matches when duePerson starts with
            // DepartmentDue. Descending order puts the longest nested prefix first. For example,
            // with duePerson "ABC" and candidates "A" and "AB", both match, "AB" sorts before "A",
            // and "AB" wins.
            var departmentTemplateEntity = await _dataContext.DocTemplates.AsNoTracking()
                .Where(p =>
                    p
                        .Category == "Основной файл документа" &&
                    p.KindTemplate == 1 &&
                    p.NameTemplate == docTemplateEntity.NameTemplate)
                .Where(p => EF.Functions.Like(duePerson, p.DepartmentDue + "%"))
                .OrderByDescending(p => p.DepartmentDue)
                .FirstOrDefaultAsync(context.CancellationToken);
            if (departmentTemplateEntity is not null)
            {
                docTemplateEntity = departmentTemplateEntity;
            }
        }

        // With addMain, a template outside the main-file category produces no file.
        if (addMain && docTemplateEntity.Category != "Основной файл документа")
        {
            return null;
        }

        // An existing TempRc is attached for update. Without any owner and with saving, a fresh
        // TempRc is created to own the file. With withoutSave and no PrjRc, the file gets no
        // owner.
        if (isnTempRc.HasValue)
        {
            this._dataContext.EnsureTracked(tempRcEntity);
        }
        else if (!isnPrj.HasValue && !withoutSave)
        {
            tempRcEntity = this._dataContext.CreateTempRc();
            this._dataContext.SetAddedState(tempRcEntity);
        }

        var rf = this._dataContext.CreateRefFile();
        // The file is named as the template's file.
        rf.Name = docTemplateEntity.NameTemplate;
        rf.Description = docTemplateEntity.NameTemplate;
        // The TempRc path (saving, no PrjRc) gives file type 7 and links both sides. Every other
        // case gives type 4, and only a PrjRc sets Owner and IsnObject.
        if (!(withoutSave || prjRcEntity != null))
        {
            rf.RefFileType = 7L;
            rf.Owner = tempRcEntity;
            rf.IsnObject = tempRcEntity.IsnTempRc;
            tempRcEntity.RefFiles.Add(rf);
        }
        else
        {
            rf.RefFileType = 4L;
            if (prjRcEntity != null)
            {
                rf.Owner = prjRcEntity;
                rf.IsnObject = isnPrj;
            }
        }

        // Explicit arguments win; otherwise the docgroup's defaults fill in the security level and
        // access mode.
        rf.Securlevel = securlevel ?? prjDefaultValues.SecurlevelFile();
        rf.AccessMode = accessMode ?? prjDefaultValues.AccessModeFile();
        // An explicit access list replaces the defaults entirely. Without one, access entries are
        // added only for modes above Private.
        if (accessList.NullableAny())
        {
            var refFileHelperService = this._dataContextHelper.RefFileHelper(rf);
            foreach (var item in accessList)
            {
                await refFileHelperService.AppendRefFileAccessAsync(item, context.CancellationToken);
            }
        }
        else if (rf.AccessMode > FileAccessMode.Private)
        {
            var refFileHelperService = this._dataContextHelper.RefFileHelper(rf);
            var refFileAccessList = prjDefaultValues.RefFileAccessList();
            if (refFileAccessList.HasValue)
            {
                var listItemsAsync =
                    await this._dataContextHelper.GetDepartmentListItemsAsync(
                        refFileAccessList.Value, null, context.CancellationToken);
                foreach (var department in listItemsAsync)
                {
                    await refFileHelperService.AppendRefFileAccessAsync(
                        department.Due,
                        context.CancellationToken);
                }
            }

            // The current user's department is appended unless an entry with that DueDep is
            // already on the file, so it is not listed twice when the default list already covered
            // it.
            var deloContext = context.GetDeloContext();
            if (!string.IsNullOrEmpty(deloContext.User.UserCl.DueDep) && !rf.RefFileAccesses.Any(p =>
                    p.DueDep == deloContext.User.UserCl.DueDep))
            {
                var dueDep = deloContext.User.UserCl.DueDep;
                await refFileHelperService.AppendRefFileAccessAsync(dueDep, context.CancellationToken);
            }
        }

        IFileTypeCl fileTypeClEntity = null;
        // Only a main-file template maps to the classifier row with IsnLclassif 1. First throws if
        // the cached table lacks that row. Other templates pass null.
        if (docTemplateEntity.Category == "Основной файл документа")
        {
            fileTypeClEntity =
                (await this._dataContextHelper.Cache.GetOrCreateTableAsync<IFileTypeCl>(context.CancellationToken))
                .First(p => p.IsnLclassif == 1);
        }

        PrjRcHelperService.SetRefFileAttributesByFileTypeCl(rf, fileTypeClEntity);
        // When the new file became type 1, the owner's other type-1 files are demoted to no type,
        // so the new file is the only one of that type. Nothing is demoted with withoutSave, or
        // when no files were loaded.
        if (rf.IsnFileType == 1)
        {
            rf.Ordernum = 1;
            if (allFilesInEntity.IsNullOrEmpty() == false && !withoutSave)
            {
                foreach (var entityInEntity in allFilesInEntity)
                {
                    if (entityInEntity.IsnFileType == 1L)
                    {
                        this._dataContext.EnsureTracked(entityInEntity);
                        entityInEntity.IsnFileType = new long?();
                    }
                }
            }
        }

        this._dataContext.SetAddedState(rf);
        this._handleStreamAccessor.SetSource(
            rf.Contents,
            docTemplateEntity.Filecontents,
            context);
        // The first save assigns IsnRefFile. Only then can the file point its batch at itself,
        // which the second save persists in a new mutation context.
        if (!withoutSave)
        {
            await this._dataContext.SaveChangesAsync(this._serviceProvider, mutationContext);
            // The new file begins its own batch, named by the key that the save gave it.
            rf.IsnRefFileBatch = rf.IsnRefFile;
            await this._dataContext.SaveChangesAsync(this._serviceProvider, mutationContext.CreateMutationContext());
        }

        return rf;
    }


    /// <summary>
    /// Stores a filled copy of the PrjRc's DOCX main file as a new type-4 file in the same batch.
    /// Returns null when there is no DOCX main file, including when a PDF main file exists.
    /// </summary>
    public async Task<IRefFile> PrepareDocxFromDraftAsync(long isnPrj, MiddlewareContextBase context)
    {
        IPrjRc prjRc =
            await this._dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(isnPrj, context.CancellationToken);
        IEnumerable<IRefFile> refFileListAsync =
            await this._dataContextHelper.GetRefFileListAsync(prjRc, "IsnPrj", 4L,
                context.CancellationToken);
        IRefFile originalFile = GetOriginalFile(refFileListAsync);
        if (originalFile == null)
        {
            return null!;
        }

        var permissionsChecker = this._dataContextHelper.PrjRcSecurity(prjRc);
        // A null verify-rights flag counts as true; only an explicit false skips the edit check.
        if (context.GetVerifyRights() != false)
        {
            (bool Result, BusinessLogicException Exception) tuple =
                await permissionsChecker.CanEditFileContentSpecialAsync(originalFile, context.CancellationToken);
            if (!tuple.Result)
            {
                throw tuple.Exception;
            }
        }

        TaskPassport passport = await this._prjPassportBuilder.GetNewTaskPassportAsync(prjRc, context.CancellationToken);
        var stream = await PrepareToDocxAsync(passport, prjRc, originalFile, context);

        // The new file copies the original's description, object and batch, making it another
        // version in that batch. Name and file type are not set here.
        try
        {
            var rf = this._dataContext.CreateRefFile();
            rf.Description = originalFile.Description;
            rf.RefFileType = new long?(4L);
            rf.IsnObject = originalFile.IsnObject;
            rf.IsnRefFileBatch = originalFile.IsnRefFileBatch;
            this._dataContext.SetAddedState(rf);
            var mutationContext1 = context.CreateMutationContext();
            this._handleStreamAccessor.SetSource(rf.Contents, stream, mutationContext1);
            await this._dataContext.SaveChangesAsync(this._serviceProvider, mutationContext1);

            return rf;
        }
        finally
        {
            // The stream is disposed only after the save, because the save reads it as the new
            // file's content.
            stream?.Dispose();
        }
    }

    /// <summary>
    /// Read-only counterpart of PrepareDocxFromDraftAsync: checks read rights instead of edit
    /// rights and saves nothing. The caller owns and must dispose the returned stream. The result
    /// is (null, null) when there is no DOCX main file.
    /// </summary>
    public async Task<(Stream, string descrtiption)> PreviewDocxFromDraftAsync(long isnPrj,
        MiddlewareContextBase context)
    {
        IPrjRc prjRc =
            await this._dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(isnPrj, context.CancellationToken);
        IEnumerable<IRefFile> refFileListAsync =
            await this._dataContextHelper.GetRefFileListAsync(prjRc, "IsnPrj", 4L,
                context.CancellationToken);
        IRefFile originalFile = GetOriginalFile(refFileListAsync);
        Stream stream = null;
        if (originalFile == null)
        {
            return (stream, null);
        }

        var securityService = await this._dataContextHelper.RefFileSecurityAsync(originalFile, context.CancellationToken);
        if ((context.GetVerifyRights() != false) && !await securityService.CanReadFileAsync(originalFile,
                context.CancellationToken))
        {
            throw ErrorHelper.MutationLogicBusinessError<BusinessLogicException>("TASK_0");
        }

        TaskPassport passport = await this._prjPassportBuilder.GetNewTaskPassportAsync(prjRc, context.CancellationToken);
        stream = await PrepareToDocxAsync(passport, prjRc, originalFile, context);

        return (stream, originalFile.Description);
    }


    /// <summary>
    /// Fills the original DOCX into a new MemoryStream, which is rewound and handed to the caller.
    /// The wrapped source is always disposed, and the stamp stream is disposed on leaving the try.
    /// </summary>
    private async Task<Stream> PrepareToDocxAsync(TaskPassport passport,
        IPrjRc prjRc,
        IRefFile originalFile,
        MiddlewareContextBase context)
    {
        var msdoc = new MemoryStream();
        var mainTemp = await _streamWrapHelper.WrapAsync(originalFile.Contents, context);
        try
        {
            // The stamp belongs to the first signer in the passport. With no signers, stampPerson
            // is null.
            string stampPerson = passport.SIGNERLIST
                .Select(s => s.SIGNERDUE).FirstOrDefault();

            using var stampStream = await _stampLoader.GetStampAsync(stampPerson, prjRc.DueDocgroup, context);

            Prepare2Docx.Run(mainTemp, passport, msdoc, stampStream);
            // Rewind so that readers start from the beginning of the filled document.
            msdoc.Position = 0;

            return msdoc;
        }
        finally
        {
            mainTemp?.Dispose();
        }
    }

    /// <summary>
    /// Forwards with no converter exception mapper, so conversion errors propagate unchanged.
    /// </summary>
    public Task FillAndCreateFromDraftAsync(
        IPrjRc prjRc,
        IRefFile origFile,
        IRefFile pdfVersion,
        IEnumerable<IRefFile> attachFiles,
        MiddlewareContextBase context)
    {
        return FillAndCreateFromDraftAsync(prjRc, origFile, pdfVersion, attachFiles, null, context);
    }

    /// <summary>
    /// Turns the filled DOCX plus attachments into a new type-1 PDF owned by prjRc. The original
    /// becomes type 3, and it and the attachments are made hidden, non-sendable and not for EDS.
    /// One save persists all of these changes.
    /// </summary>
    public async Task FillAndCreateFromDraftAsync(
        IPrjRc prjRc,
        IRefFile origFile,
        IRefFile pdfVersion,
        IEnumerable<IRefFile> attachFiles,
        Func<Exception, BusinessLogicException> converterBusinessEx,
        MiddlewareContextBase context)
    {
        if (origFile == null)
        {
            return;
        }

        // Initializes the helper with this context before the security service is obtained.
        this._dataContextHelper.Init(context);
        var securityService = await this._dataContextHelper.RefFileSecurityAsync(origFile, context.CancellationToken);

        if ((context.GetVerifyRights() != false) && !await securityService.CanReadFileAsync(origFile,
                context.CancellationToken))
        {
            throw ErrorHelper.MutationLogicBusinessError<BusinessLogicException>("TASK_0");
        }

        TaskPassport passport = await this._prjPassportBuilder.GetNewTaskPassportAsync(prjRc, context.CancellationToken);
        // Each attachment is converted to a PDF stream first, in the order of attachFiles, and
        // passed to Prepare2Pdf with the value true.
        var attachFilesStream = new Dictionary<Stream, bool>();
        if (attachFiles != null)
        {
            foreach (var childFile in attachFiles)
            {
                var stream = await GetPdfFromAttachFileAsync(childFile, context);
                attachFilesStream.Add(stream, true);
                this._dataContext.EnsureTracked(childFile);
                // Attachments folded into the PDF are hidden and barred from sending and EDS. The
                // changes are staged and saved with the PDF below.
                childFile.SendEnabled = 0L;
                childFile.ApplyEds = 0L;
                childFile.IsHidden = 1L;
            }
        }

        var ms = new MemoryStream();
        try
        {
            try
            {
                using (var docx = await PrepareToDocxAsync(passport, prjRc, origFile, context))
                {
                    Prepare2Pdf.Run(docx, passport, ms, attachFilesStream,
                        Settings.Current.PdfTaskFormat,
                        Settings.Current.PdfVersion,
                        Settings.Current.PdfExportOptimize);
                }
            }
            catch (Exception e)
            {
                // With no mapper, the original exception is rethrown as is. Otherwise the mapper
                // turns it into a business exception that replaces it.
                if (converterBusinessEx is null)
                {
                    throw;
                }

                throw converterBusinessEx(e);
            }

            // Rewind so the save reads the whole PDF.
            ms.Position = 0;
            this._dataContext.EnsureTracked(origFile);
            origFile.IsnFileType = 3;
            origFile.SendEnabled = 0;
            origFile.ApplyEds = 0;
            origFile.IsHidden = 1;
            var pdfRefFile = this._dataContext.CreateRefFile();
            // The name keeps the original's base and swaps in a .pdf extension: "Letter.docx"
            // becomes "Letter.pdf".
            pdfRefFile.Description =
                Path.GetFileNameWithoutExtension(origFile.Description) + ".pdf";
            pdfRefFile.Name = Path.GetFileNameWithoutExtension(origFile.Name) + ".pdf";
            pdfRefFile.IsnObject = prjRc.IsnPrj;
            pdfRefFile.Owner = prjRc;
            pdfRefFile.IsnFileType = 1L;
            pdfRefFile.RefFileType = 4L;
            pdfRefFile.Ordernum = 1L;
            // Given a previous PDF version, the new PDF joins that file's batch. Otherwise no
            // batch is set here.
            if (pdfVersion != null)
            {
                pdfRefFile.IsnRefFileBatch = pdfVersion.IsnRefFileBatch;
            }

            // Unlike the edit check earlier, a null verify-rights flag becomes true in the new
            // mutation context.
            var mutationContext1 =
                MiddlewareHelper.CreateMutationContext(this._dataContext, context.GetDeloContext().User, context.GetVerifyRights() ?? true,
                    context.GetDeloContext().ViewContext, null, ExtProtOperationType.None, context.CancellationToken);
            this._handleStreamAccessor.SetSource(pdfRefFile.Contents, ms, mutationContext1);
            this._dataContext.SetAddedState(pdfRefFile);
            await this._dataContext.SaveChangesAsync(this._serviceProvider, mutationContext1);
        }
        finally
        {
            // ms is disposed only after the save has consumed it as pdfRefFile's content.
            ms?.Dispose();
        }
    }

    /// <summary>
    /// Forwards without a previous PDF version, so the new PDF's batch is left unset.
    /// </summary>
    public Task FillAndCreateFromDraftAsync(IPrjRc prjRc, IRefFile origFile, IEnumerable<IRefFile> attachFiles,
        MiddlewareContextBase context)
    {
        return FillAndCreateFromDraftAsync(prjRc, origFile, null!, attachFiles, context);
    }

    /// <summary>
    /// Uses the PrjRc's DOCX main file and every type-4 file tagged "#сборка" as attachments. When
    /// a PDF main file exists, origFile is null and nothing happens.
    /// </summary>
    public async Task FillAndCreateFromDraftAsync(IPrjRc prjRc, MiddlewareContextBase context)
    {
        IEnumerable<IRefFile> refFileListAsync =
            await this._dataContextHelper.GetRefFileListAsync(prjRc, "IsnPrj", 4L,
                context.CancellationToken);
        IRefFile origFile = GetOriginalFile(refFileListAsync);
        List<IRefFile> list = refFileListAsync.Where(rf => rf.Tag == "#сборка").ToList();
        await FillAndCreateFromDraftAsync(prjRc, origFile, list, context);
    }

    /// <summary>
    /// Renders HTML text into an empty Aspose.Words document and writes it out as PDF. The output
    /// stream is left positioned after the copied bytes.
    /// </summary>
    private static async Task ConvertHtmlToPdfAsync(Stream input, Stream outputStream, int pdfExportOptimize)
    {
        Briraria.Platform.ThirdParty.AsposeLicense.SetAsposeLicense.WordsLicense();
        using var tempStream = new MemoryStream();
        tempStream.Position = 0L;
        var doc = new Aspose.Words.Document();
        // The new document's default content is removed, so only the inserted HTML appears in the
        // output.
        doc.RemoveAllChildren();
        var builder = new Aspose.Words.DocumentBuilder(doc);
        using (var sr = new StreamReader(input))
        {
            builder.InsertHtml(await sr.ReadToEndAsync());
        }

        var saveOptions = new Aspose.Words.Saving.PdfSaveOptions();
        // A positive optimize setting is used directly as the JPEG quality; otherwise the
        // library's default quality applies.
        if (pdfExportOptimize > 0)
        {
            saveOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
        }

        doc.Save(tempStream, saveOptions);
        tempStream.Position = 0L;
        tempStream.CopyTo(outputStream);
    }

    /// <summary>
    /// Returns a readable PDF stream for an attachment. A .pdf file is wrapped as is; other formats
    /// are converted into a new MemoryStream, picking the converter by extension.
    /// </summary>
    private async Task<Stream> GetPdfFromAttachFileAsync(IRefFile refFile,
        MiddlewareContextBase context)
    {
        // The extension is lower-cased and keeps its dot, so "Report.XLSX" gives ".xlsx", which is
        // then looked up in the Settings lists.
        string ext = Path.GetExtension(refFile.Name).ToLower();
        if (ext == ".pdf")
        {
            return await _streamWrapHelper.WrapAsync(refFile.Contents, context);
        }

        var outStream = new MemoryStream();
        // Lists are checked in order: HTML, Word, Excel, PowerPoint, image. The first list
        // containing the extension picks the converter.
        if (Settings.Current.HtmlExt.Contains(ext))
        {
            using (var stream = await this._handleStreamAccessor.GetStreamAsync(refFile.Contents, context))
            {
                await ConvertHtmlToPdfAsync(stream, outStream,
                    Settings.Current.PdfExportOptimize);
            }
        }
        else
        {
            using var stream = await _streamWrapHelper.WrapAsync(refFile.Contents, context);
            if (Settings.Current.WordExt.Contains(ext))
            {
                AsposeWordConverter.Convert(stream, outStream,
                    Settings.Current.PdfFormat,
                    Settings.Current.PdfVersion,
                    Settings.Current.PdfExportOptimize);
            }
            else if (Settings.Current.ExcelExt.Contains(ext))
            {
                AsposeExcelConverter.Convert(stream, outStream,
                    Settings.Current.PdfFormat,
                    Settings.Current.PdfVersion,
                    Settings.Current.PdfExportOptimize);
            }
            else if (Settings.Current.PowerPointExt.Contains(ext))
            {
                AsposePowerPointConverter.Convert(stream, outStream,
                    Settings.Current.PdfFormat,
                    Settings.Current.PdfVersion,
                    Settings.Current.PdfExportOptimize);
            }
            else if (Settings.Current.ImageExt.Contains(ext))
            {
                AsposeImageConverter.Convert(stream, outStream,
                    Settings.Current.PdfFormat,
                    Settings.Current.PdfVersion,
                    Settings.Current.PdfExportOptimize);
            }
            else
            {
                // An extension found in none of the lists stops the whole merge with this
                // exception.
                throw new InvalidOperationException("Cannot convert from format " + ext);
            }
        }

        return outStream;
    }
}

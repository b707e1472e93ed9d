using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// The text storage of projects (the tolk table): the texts and added files of a project, each
    /// under the project's global content id, a kind ("kind|subkind", <see cref="TolkKind"/>,
    /// <see cref="TolkSubKind"/>), a name and a file kind. A text moved to the storage is kept
    /// there (InStorage 1) until the storage is cleared.
    /// </summary>
    public class TolkFunctions
    {
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;

        public TolkFunctions(IDataContext dataContext, DataContextHelperService dataContextHelper)
        {
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
        }

        /// <summary>
        /// Adds an entry to the text storage and gives its key. With save set, the entry is saved
        /// at once through the given mutation context.
        /// </summary>
        public async Task<long> TolkAddAsync(string contentId, string kind, string name, long fileKind, bool save, MutationContext context,
            CancellationToken cancellationToken = default)
        {
            var tolk = _dataContext.CreateTolk();
            tolk.IsnTolk = await _dataContextHelper.GetSeqAsync("seq_tolk", cancellationToken);
            tolk.ContentId = contentId;
            tolk.Kind = kind;
            tolk.Name = name;
            tolk.FileKind = fileKind;
            tolk.InStorage = 0;
            _dataContext.Entry(tolk).State = EntityState.Added;
            if (save)
                await _dataContext.SaveChangesAsync(cancellationToken);
            return tolk.IsnTolk!.Value;
        }

        /// <summary>
        /// Moves the entries of the content and file kind to the storage (InStorage 1). With save
        /// set, the change is saved at once.
        /// </summary>
        public async Task TolkMoveObject2StorageAsync(string contentId, long fileKind, bool save, CancellationToken cancellationToken = default)
        {
            var rows = await _dataContext.Tolks.Where(p => p.ContentId == contentId && p.FileKind == fileKind && p.InStorage != 1)
                .ToListAsync(cancellationToken);
            foreach (var row in rows)
                row.InStorage = 1;
            if (save)
                await _dataContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Clears the content and file kind's entries kept in the storage, in the database at once.
        /// </summary>
        public Task TolkClearStorageAsync2(string contentId, long fileKind, CancellationToken cancellationToken = default)
            => _dataContext.Tolks.Where(p => p.ContentId == contentId && p.FileKind == fileKind && p.InStorage == 1)
                .ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>
    /// The kinds of the text storage's entries (the first part of Tolk.Kind).
    /// </summary>
    public static class TolkKind
    {
        public const string Ref = "REF";
        public const string Project = "PRJ";
    }

    /// <summary>
    /// The subkinds of the text storage's entries (the second part of Tolk.Kind).
    /// </summary>
    public static class TolkSubKind
    {
        public const string CrdPrj = "CRD_PRJ";
        public const string AddFile = "ADD_FILE";
    }

    /// <summary>
    /// The content of the text storage: a project's converted text kept under its content id.
    /// </summary>
    public class FileStorageFunctions
    {
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;

        public FileStorageFunctions(IDataContext dataContext, DataContextHelperService dataContextHelper)
        {
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
        }

        /// <summary>
        /// Keeps the content under the content id and file kind: the stored entry's content is
        /// replaced, or a new entry is added, with the save of the operation.
        /// </summary>
        public async Task StorageAddFromDbStreamAsync(string contentId, long fileKind, byte[] content, CancellationToken cancellationToken = default)
        {
            var tolk = await _dataContext.Tolks.FirstOrDefaultAsync(p => p.ContentId == contentId && p.FileKind == fileKind && p.InStorage != 1, cancellationToken);
            if (tolk == null)
            {
                tolk = _dataContext.CreateTolk();
                tolk.IsnTolk = await _dataContextHelper.GetSeqAsync("seq_tolk", cancellationToken);
                tolk.ContentId = contentId;
                tolk.FileKind = fileKind;
                tolk.InStorage = 0;
                _dataContext.Entry(tolk).State = EntityState.Added;
            }
            tolk.Content = content;
        }
    }

    /// <summary>
    /// The versions of a project's document kept in the text storage.
    /// </summary>
    public class PrjRefFunctions
    {
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;

        public PrjRefFunctions(IDataContext dataContext, DataContextHelperService dataContextHelper)
        {
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
        }

        /// <summary>
        /// Keeps the given text as a version of the project's document (kind REF|CRD_PRJ, named by
        /// the version's number) and saves it at once.
        /// </summary>
        public async Task<ITolk> CreateAndSavePrjDocumentVersionCLOBAsync(IPrjRc prjRc, PrjTextRtf text, CancellationToken cancellationToken = default)
        {
            var tolk = _dataContext.CreateTolk();
            tolk.IsnTolk = await _dataContextHelper.GetSeqAsync("seq_tolk", cancellationToken);
            tolk.ContentId = prjRc.GetGlobalContentId();
            tolk.Kind = string.Join("|", TolkKind.Ref, TolkSubKind.CrdPrj);
            tolk.Name = string.Concat(prjRc.FreeNum, prjRc.Prjsuf, " ", prjRc.PrjYear);
            tolk.FileKind = FileKind.RTF;
            tolk.InStorage = 0;
            tolk.Content = System.Text.Encoding.UTF8.GetBytes(text.Text ?? string.Empty);
            _dataContext.Entry(tolk).State = EntityState.Added;
            await _dataContext.SaveChangesAsync(cancellationToken);
            return tolk;
        }
    }

    /// <summary>
    /// The names of user folders (a project's direction is one).
    /// </summary>
    public class UfolderCacheService
    {
        private readonly IDataContext _dataContext;

        public UfolderCacheService(IDataContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// The folder's name; empty when there is no such folder.
        /// </summary>
        public string GetUfolderAsString(long isnUfolder)
            => _dataContext.Ufolders.AsNoTracking().Where(p => p.IsnRefUfolder == isnUfolder).Select(p => p.FolderName).FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// A mapping of file extensions to a storage file kind: the extensions it includes, and the
    /// joined name whose part after the first character is the kind's number ("K12" for 12).
    /// Mappings are registered as services.
    /// </summary>
    public class ExtensionMapping
    {
        public IReadOnlyList<string> IncludedExtensionNames { get; init; } = Array.Empty<string>();

        public string JoinedExtensionName { get; init; }
    }
}

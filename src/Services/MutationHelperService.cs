/*
 * Carries out storage-level changes for files attached to records, project folder items, record
 * weights, automatic registration of a document from a signed project, session-store values, and
 * deleting or restoring registered documents. Most public methods take a MiddlewareContextBase and
 * load entities through DataContextHelperService or IDataContext queries. They run rights checks,
 * then mark entities as added, tracked or deleted on the shared data context, and usually finish
 * with one SaveChangesAsync that gets a mutation context from
 * MiddlewareHelper.CreateMutationContext. Because the data context is shared, helpers such as
 * CheckAndAddPrjFolderItemAsync only stage changes and rely on the caller's later save. The
 * logical delete and restore methods run inside RunUnderTransactionAsync, write protocol entries
 * through ProtWrite, and report success or failure to the external protocol through
 * DocRcWriteToExtProtAsync.
 */
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Update;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage;
using System.Runtime.CompilerServices;

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class MutationHelperService
    {
        /// <summary>
        /// Unit of work shared by the methods here; anything one call stages on it, such as a
        /// folder item added in CheckAndAddPrjFolderItemAsync, stays pending until a later
        /// SaveChangesAsync on the same context.
        /// </summary>
        private readonly IDataContext _dataContext;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Helper for entity lookups and security objects; several methods call Init(baseContext)
        /// on it before using it, and the security objects it returns drive the rights checks
        /// below.
        /// </summary>
        private readonly DataContextHelperService _dataContextHelper;
        private readonly AspectLogicTypesMap _aspectLogicTypesMap;
        private readonly ILogger _logger;
        /// <summary>
        /// Session cache of visited documents and projects, filled by
        /// RememberVisitedDuringSessionArgument.
        /// </summary>
        private readonly RefLinkVisitedNodesHelperService _refLinkVisitedNodesHelper;
        /// <summary>
        /// Protocol writer: entries passed to Write in the logical delete and restore methods are
        /// saved by a later FlushAsync with rights verification off.
        /// </summary>
        private readonly ProtWrite _protWrite;
        /// <summary>
        /// External protocol service; its Delete, Update, FailDelete and FailUpdate methods are
        /// passed as delegates into DocRcWriteToExtProtAsync, which then calls Flush.
        /// </summary>
        private readonly ExtProtHelperService _extProtService;

        /// <summary>
        /// Only stores the given collaborators; no work happens until a method is called.
        /// </summary>
        public MutationHelperService(
            IDataContext dataContext,
            IServiceProvider serviceProvider,
            DataContextHelperService dataContextHelper,
            AspectLogicTypesMap aspectLogicTypesMap,
            ILogger<MutationHelperService> logger,
            RefLinkVisitedNodesHelperService refLinkVisitedNodesHelper,
            ProtWrite protWrite,
            ExtProtHelperService extProtService
            )
        {
            _dataContext = dataContext;
            _serviceProvider = serviceProvider;
            _dataContextHelper = dataContextHelper;
            _aspectLogicTypesMap = aspectLogicTypesMap;
            _logger = logger;
            _refLinkVisitedNodesHelper = refLinkVisitedNodesHelper;
            _protWrite = protWrite;
            _extProtService = extProtService;
        }

        /// <summary>
        /// Sets LockFlag to 1 on each listed file and saves them all in one SaveChangesAsync at the
        /// end. A missing id, a version file or a failed project rights check throws before that
        /// save, so this call then saves none of the locks. Files staged earlier in the loop stay
        /// tracked on the shared context.
        /// </summary>
        public async Task LockRefFilesAsync(long[] ids, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            foreach (var isnRefFile in ids)
            {
                var refFile = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IRefFile>(isnRefFile, baseContext.CancellationToken);
                if (refFile == null)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_NOT_FOUND");
                }

                // Version entries (the Version and VersionShared kinds) cannot be locked.
                if (refFile.RefFileType == FileKind.Version ||
                    refFile.RefFileType == FileKind.VersionShared)
                {
                    throw new InvalidOperationException(SystemErrors.SFILE_7);
                }
                // An already locked file of a project document needs the right to change the lock
                // flag; without it the error names the user holding the lock and the file
                // description. Files of other document kinds, and files not yet locked, pass with
                // no rights check here.
                if (refFile.KindDoc == DocumentKind.ProjectDocument)
                {
                    var prjRc = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(refFile.IsnRefDoc, baseContext.CancellationToken);
                    var prjSecurity = _dataContextHelper.PrjRcSecurity(prjRc);
                    if (refFile.LockFlag == 1)
                    {
                        if (!await prjSecurity.CanEditFileLockFlagAsync(refFile, baseContext.CancellationToken))
                        {
                            var lockUser = await _dataContextHelper.GetEntityFromReferenceAsync<IRefFile, IUserCl>(refFile, p => p.UserLock, baseContext.CancellationToken);
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_1", lockUser.SurnamePatron, refFile.Description);
                        }
                    }
                }

                // EnsureTracked is called before the flag is set so that the change is picked up
                // by the save below.
                _dataContext.EnsureTracked(refFile);
                refFile.LockFlag = 1;
            }
            var context = MiddlewareHelper.CreateMutationContext(baseContext);
            await _dataContext.SaveChangesAsync(_serviceProvider, context);
        }

        /// <summary>
        /// Clears LockFlag on each listed file; files whose flag is not 1 are left untouched, and
        /// no rights check is done here. A missing id throws before the shared save, so none of the
        /// unlocks are saved in that case.
        /// </summary>
        public async Task UnlockRefFilesAsync(long[] ids, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            foreach (var isnRefFile in ids)
            {
                var refFile = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IRefFile>(isnRefFile, baseContext.CancellationToken);
                if (refFile == null)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_NOT_FOUND");
                }
                if (refFile.LockFlag == 1)
                {
                    _dataContext.EnsureTracked(refFile);
                    refFile.LockFlag = 0;
                }
            }
            var context = MiddlewareHelper.CreateMutationContext(baseContext);
            await _dataContext.SaveChangesAsync(_serviceProvider, context);
        }

        /// <summary>
        /// Restores a stored version by adding a new current file that copies it; the version row
        /// itself is not changed. Example: a VersionShared entry with LockFlag 1, locked by the
        /// current user, with ReleaseLock false, yields a FileShared file with LockFlag 1, attached
        /// to the same object as the batch's current file.
        /// </summary>
        public async Task RestoreRefFileVersionAsync(RestoreRefFile input, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            var refFile = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IRefFile>(input.Id, baseContext.CancellationToken);

            if (refFile != null)
            {
                // Only version entries can be restored; a plain file id is rejected.
                if (refFile.RefFileType != FileKind.Version && refFile.RefFileType != FileKind.VersionShared)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_NOT_VERSION");
                }

                // A version locked by another user cannot be restored; a lock held by the caller
                // does not block it.
                if (refFile.LockFlag == 1 && refFile.IsnUserLock != baseContext.GetDeloContext().User.UserCl.IsnLclassif)
                {
                    var userLock = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IUserCl>(refFile.IsnUserLock, baseContext.CancellationToken);
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_1", userLock.SurnamePatron, refFile.Description);
                }

                var refFileForAdd = _dataContext.CreateRefFile();
                // The new file takes the object of the batch's current file, found through
                // GetCurrentRefFileAsync, and keeps the version's batch id.
                var currentRefFile = await _dataContextHelper.GetCurrentRefFileAsync(refFile, baseContext.CancellationToken);
                refFileForAdd.IsnObject = currentRefFile.IsnObject;
                refFileForAdd.IsnRefFileBatch = refFile.IsnRefFileBatch;
                // ReleaseLock true gives an unlocked file; false or null copies the version's lock
                // flag.
                if (input.ReleaseLock == true)
                {
                    refFileForAdd.LockFlag = 0;
                }
                else
                {
                    refFileForAdd.LockFlag = refFile.LockFlag;
                }

                if (refFile.RefFileType == FileKind.Version)
                {
                    refFileForAdd.RefFileType = FileKind.File;
                }
                else if (refFile.RefFileType == FileKind.VersionShared)
                {
                    refFileForAdd.RefFileType = FileKind.FileShared;
                }
                // A blank or whitespace-only description in the input falls back to the version's
                // description.
                refFileForAdd.Description = !string.IsNullOrWhiteSpace(input.Description) ? input.Description : refFile.Description;
                refFileForAdd.Name = refFile.Name;
                refFileForAdd.VersionNote = input.VersionNote;
                _dataContext.SetAddedState(refFileForAdd);
                // Accesses, the EDS list and the contents source are copied from the version
                // before the single save; the EDS copy uses the mutation context created just
                // above.
                var refFileHelper = _dataContextHelper.RefFileHelper(refFileForAdd);
                await refFileHelper.CopyRefFileAccessesAsync(refFile, baseContext.CancellationToken);
                var context = MiddlewareHelper.CreateMutationContext(baseContext);
                await refFileHelper.CopyEdsListNewAsync(refFile, context, isRegistration: false);
                refFileForAdd.Contents.SetSource(refFile.Contents, context);
                await _dataContext.SaveChangesAsync(_serviceProvider, context);
            }
            else
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_NOT_FOUND");
            }
        }

        /// <summary>
        /// Puts a project into the ControlProj cabinet folders of its executors, meaning rows with
        /// IsExec 1. A missing project throws. A project with no such executors returns before the
        /// rights check and saves nothing; otherwise the caller needs CanExecProjectAsync on the
        /// project.
        /// </summary>
        public async Task PutPrjRcToCabinetFolderAsync(long isnPrj, MiddlewareContextBase baseContext)
        {
            var prjRc = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(isnPrj, baseContext.CancellationToken);
            if (prjRc == null)
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("PRJ_RC_NOT_FOUND");
            // Executors are read without tracking and with Person included, because the person's
            // cabinet id selects the target folder.
            var prjExecList = await _dataContext.PrjExecs
                .Where(p => p.IsnPrj == prjRc.IsnPrj && p.IsExec == 1)
                .Include(p => p.Person)
                .AsNoTracking()
                .ToListAsync(baseContext.CancellationToken);
            if (prjExecList.Any() == false)
                return;
            _dataContextHelper.Init(baseContext);
            var canMoveInCabinet = await _dataContextHelper.PrjRcSecurity(prjRc).CanExecProjectAsync(baseContext.CancellationToken);
            if (!canMoveInCabinet)
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_4");
            var context = MiddlewareHelper.CreateMutationContext(baseContext);
            // The save runs with rights verification off; the project right was checked just
            // above.
            context.SetVerifyRights(false);
            foreach (var prjExec in prjExecList)
            {
                // Executors whose person has no cabinet are skipped. CheckAndAddPrjFolderItemAsync
                // only stages new items, and all of them are saved together below.
                if (prjExec.Person?.IsnCabinet != null)
                {
                    await CheckAndAddPrjFolderItemAsync(prjRc.IsnPrj, prjExec.IsnPrjExec, null,
                        prjExec.Person.IsnCabinet, CabinetFolderKind.ControlProj, baseContext.CancellationToken);
                }
            }
            await _dataContext.SaveChangesAsync(_serviceProvider, context);
        }

        /// <summary>
        /// Returns the existing folder item for the executor or visa-sign id, or else stages a new
        /// one in the cabinet folder of the given kind. Nothing is saved here: the new item and the
        /// executor's FolderFlag change stay pending on the shared context for the caller's
        /// SaveChangesAsync. When the cabinet has no folder of that kind, null is returned and
        /// nothing is staged.
        /// </summary>
        public async Task<IPrjFolderItem> CheckAndAddPrjFolderItemAsync(long? isnPrj, long? isnPrjExec, long? isnPrjVisaSign, long? isnCabinet, CabinetFolderKind folderKind, CancellationToken cancellationToken = default)
        {
            var prjFolderItem = await GetPrjFolderItemAsync(isnPrj, isnPrjExec, isnPrjVisaSign, cancellationToken);
            if (prjFolderItem == null)
            {
                var folder = await _dataContextHelper.GetEntityAsync<IFolder>(cancellationToken, CacheUse.Normal, ("IsnCabinet", isnCabinet), ("FolderKind", folderKind));
                if (folder == null)
                {
                    return null;
                }
                prjFolderItem = _dataContext.CreatePrjFolderItem();
                prjFolderItem.IsnPrj = isnPrj;
                prjFolderItem.IsnPrjExec = isnPrjExec;
                prjFolderItem.IsnPrjVisaSign = isnPrjVisaSign;
                prjFolderItem.IsnFolder = folder.IsnFolder.Value;
                // New items start with GreenFlag 1; the Mark…FolderItemAsRead methods later set it
                // back to 0.
                prjFolderItem.GreenFlag = 1;
                _dataContext.SetAddedState(prjFolderItem);
                // The executor's folder flag is set only when an executor id is given.
                if (isnPrjExec.HasValue)
                {
                    var prjExec = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjExec>(isnPrjExec, cancellationToken);
                    _dataContext.EnsureTracked(prjExec);
                    prjExec.FolderFlag = 1;
                }
            }
            return prjFolderItem;
        }

        /// <summary>
        /// Looks up a project folder item by executor id, or by visa-sign id when no executor id is
        /// given. The executor id wins when both are set, and with neither the result is null.
        /// SingleOrDefaultAsync throws if more than one row matches, and the row is read without
        /// tracking.
        /// </summary>
        public async Task<IPrjFolderItem> GetPrjFolderItemAsync(long? isnPrj, long? isnPrjExec, long? isnPrjVisaSign, CancellationToken cancellationToken = default)
        {
            IPrjFolderItem prjFolderItem = null;
            if (isnPrjExec.HasValue)
            {
                prjFolderItem = await _dataContext.PrjFolderItems
                    .Where(p => p.IsnPrj == isnPrj && p.IsnPrjExec == isnPrjExec)
                    .AsNoTracking()
                    .SingleOrDefaultAsync(cancellationToken);
            }
            else if (isnPrjVisaSign.HasValue)
            {
                prjFolderItem = await _dataContext.PrjFolderItems
                    .Where(p => p.IsnPrj == isnPrj && p.IsnPrjVisaSign == isnPrjVisaSign)
                    .AsNoTracking()
                    .SingleOrDefaultAsync(cancellationToken);
            }
            return prjFolderItem;
        }

        /// <summary>
        /// Loads the requested folder items that still have GreenFlag 1, using the ToListAsync
        /// overload that takes a QueryContext built from baseContext, then clears their flag. Ids
        /// that match nothing, or whose flag is already 0, are simply absent from the list.
        /// </summary>
        public async Task MarkPrjFolderItemAsReadWithRightCheckAsync(IEnumerable<long> isnFolderItems, MiddlewareContextBase baseContext)
        {
            var folderItems = await _dataContext.PrjFolderItems
                .Join(isnFolderItems.AsQueryable(_dataContext), prj => prj.IsnFolderItem, d => d.Item1, (prj, _) => prj)
                .Where(p => p.GreenFlag == 1)
                .ToListAsync(_serviceProvider, new QueryContext<IPrjFolderItem>(baseContext));
            await MarkFolderItemAsReadAsync(folderItems, baseContext);
        }
        /// <summary>
        /// Same steps as the project variant, for document folder items.
        /// </summary>
        public async Task MarkDocFolderItemAsReadWithRightCheckAsync(IEnumerable<long> isnFolderItems, MiddlewareContextBase baseContext)
        {
            var folderItems = await _dataContext.DocFolderItems
                .Join(isnFolderItems.AsQueryable(_dataContext), prj => prj.IsnFolderItem, d => d.Item1, (prj, _) => prj)
                .Where(p => p.GreenFlag == 1)
                .ToListAsync(_serviceProvider, new QueryContext<IDocFolderItem>(baseContext));
            await MarkFolderItemAsReadAsync(folderItems, baseContext);
        }

        /// <summary>
        /// Same steps as the project variant, for DosFolderItems.
        /// </summary>
        public async Task MarkDosFolderItemAsReadWithRightCheckAsync(IEnumerable<long> isnFolderItems, MiddlewareContextBase baseContext)
        {
            var folderItems = await _dataContext.DosFolderItems
                .Join(isnFolderItems.AsQueryable(_dataContext), prj => prj.IsnFolderItem, d => d.Item1, (prj, _) => prj)
                .Where(p => p.GreenFlag == 1)
                .ToListAsync(_serviceProvider, new QueryContext<IDosFolderItem>(baseContext));
            await MarkFolderItemAsReadAsync(folderItems, baseContext);
        }
        /// <summary>
        /// Sets GreenFlag through the entity indexer so one method serves all three folder item
        /// types; the value is given as a long (0L). An empty list saves nothing; otherwise one
        /// save runs with rights verification off.
        /// </summary>
        private async Task MarkFolderItemAsReadAsync<T>(List<T> folderItems, MiddlewareContextBase baseContext) where T : class, IKeyedEntity
        {
            if (folderItems.Count != 0)
            {
                foreach (var folderItem in folderItems)
                {
                    folderItem["GreenFlag"] = 0L;
                }

                var context = MiddlewareHelper.CreateMutationContext(baseContext);
                context.SetVerifyRights(false);
                await _dataContext.SaveChangesAsync(_serviceProvider, context);
            }
        }

        /// <summary>
        /// Stores the DuePerson of the project's author executor (IsAuthor 1) in custom storage,
        /// under a key built from the current user's id. If there is no author, or the value is
        /// null or empty, nothing is written or saved.
        /// </summary>
        public async Task SetLastPrjExecAsync(long isnPrj, MiddlewareContextBase baseContext)
        {
            var user = baseContext.GetDeloContext().User;

            var lastDueDep = await _dataContext.PrjExecs
                .Where(p => p.IsnPrj == isnPrj && p.IsAuthor == 1)
                .Select(p => p.DuePerson)
                .FirstOrDefaultAsync(baseContext.CancellationToken);

            if (!string.IsNullOrEmpty(lastDueDep))
            {
                // The entry is written through the shared data context and then saved with rights
                // verification off.
                await CustomStorageHelper.AddOrUpdateAsync(_dataContext,
                    CustomStorageHelper.GetValueId("PreviousPrj.FirstPrjExec", user.UserId),//key
                    1L, //isnNamespace
                    lastDueDep, //storedValue
                    125L, //includedErrTextId
                    "ISN#" + user.UserId);//isl_uid
                var context = MiddlewareHelper.CreateMutationContext(baseContext);
                context.SetVerifyRights(false);
                await _dataContext.SaveChangesAsync(_serviceProvider, context);
            }
        }


        /// <summary>
        /// Creates copies of buffered files on object isnObject with kind refFileType. A null
        /// buffer does nothing and an empty one throws FILE_14. Ids that match no stored file are
        /// skipped, so a buffer holding only unknown ids returns without error. Files the caller
        /// may not copy are skipped, but if none can be copied SFILE_13 is thrown before saving.
        /// </summary>
        public async Task CopyRefFilesFromBuffer(long isnObject, long refFileType, CustomArgumentCopyRefFilesFromBuffer buffer, MutationContext context)
        {
            if (buffer == null)
            {
                return;
            }

            if (!buffer.RefFiles.Any())
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_14");
            }

            // Distinct ids become a queryable joined to RefFiles, so one query loads all source
            // files without tracking.
            var queryParams = buffer.RefFiles.Select(p => p.IsnRefFile).Distinct().AsQueryable(_dataContext);

            var filesOld = await _dataContext.RefFiles.Join(queryParams, rf => rf.IsnRefFile, key => key.Item1, (ver, key) => ver)
                .AsNoTracking().ToListAsync(context.CancellationToken);

            bool isVersion = false;
            if (filesOld.IsNullOrEmpty())
            {
                return;
            }

            var refFilesForReload = new List<IRefFile>();
            bool throwError = true;
            foreach (var fileOld in filesOld)
            {
                // Single throws if the buffer lists the same id twice, even though the query above
                // removed duplicates.
                var info = buffer.RefFiles.Single(p => p.IsnRefFile == fileOld.IsnRefFile);

                var refFileSecurity = await _dataContextHelper.RefFileSecurityAsync(fileOld, context.CancellationToken);

                // An entry with a batch id is copied as a version. The buffer must then hold
                // exactly one entry (otherwise FILE_21), and a missing copy right is an error
                // (OTHER_34) rather than a silent skip. When isVersion is true, the old file's
                // properties and accesses are not carried over below.
                if (info.IsnRefFileBatch.HasValue)
                {
                    if (buffer.RefFiles.Length > 1)
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_21");
                    }

                    if (!await refFileSecurity.CanCopyFileAsync(fileOld, context.CancellationToken))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_34", fileOld.Description);
                    }
                    isVersion = true;
                }

                // Files the caller may not copy are skipped without error; the first copyable file
                // clears throwError.
                if (await refFileSecurity.CanCopyFileAsync(fileOld, context.CancellationToken))
                {
                    throwError = false;
                    var refFile = _dataContext.CreateRefFile();

                    // Each created file is kept in this list so that it can be reloaded after the
                    // save.
                    refFilesForReload.Add(refFile);

                    refFile.IsnObject = isnObject;
                    refFile.RefFileType = refFileType;
                    refFile.IsnRefFileBatch = info.IsnRefFileBatch;
                    refFile.VersionNote = info.VersionNote;
                    refFile.Name = fileOld.Name;

                    if (!string.IsNullOrEmpty(info.Description))
                    {
                        refFile.Description = info.Description;
                    }
                    else
                    {
                        refFile.Description = fileOld.Description;
                    }

                    // Only ReleaseLock true sets LockFlag here; otherwise the flag keeps the value
                    // CreateRefFile gave it.
                    if (info.ReleaseLock == true)
                    {
                        refFile.LockFlag = 0;
                    }

                    // Each of these properties follows the same rule: CopyProperties true takes it
                    // from the buffer entry, a plain copy otherwise takes it from the source file,
                    // and a version copy without CopyProperties leaves it at its initial value.
                    // Example: isVersion true with CopyProperties false leaves AccessMode,
                    // Securlevel, IsHidden and SendEnabled unset.
                    if (info.CopyProperties == true)
                    {
                        refFile.AccessMode = info.AccessMode;
                    }
                    else if (!isVersion)
                    {
                        refFile.AccessMode = fileOld.AccessMode;
                    }

                    if (info.CopyProperties == true)
                    {
                        refFile.Securlevel = info.Securlevel;
                    }
                    else if (!isVersion)
                    {
                        refFile.Securlevel = fileOld.Securlevel;
                    }

                    if (!isVersion)
                    {
                        refFile.EpguFlag = fileOld.EpguFlag;
                    }

                    if (info.CopyProperties == true)
                    {
                        refFile.IsHidden = info.IsHidden;
                    }
                    else if (!isVersion)
                    {
                        refFile.IsHidden = fileOld.IsHidden;
                    }

                    // DontdelFlag is copied only for plain copies, and only when CanUseDontdelFlag
                    // allows it for the new file.
                    if (!isVersion && refFile.CanUseDontdelFlag())
                    {
                        refFile.DontdelFlag = fileOld.DontdelFlag;
                    }

                    if (info.CopyProperties == true)
                    {
                        refFile.SendEnabled = info.SendEnabled;
                    }
                    else if (!isVersion)
                    {
                        refFile.SendEnabled = fileOld.SendEnabled;
                    }

                    // ApplyEds is only ever set to 1 here, and only when properties are copied.
                    if (info.CopyProperties == true)
                    {
                        if (info.ApplyEds == true)
                        {
                            refFile.ApplyEds = 1;
                        }
                    }

                    if (info.Ordernum.HasValue)
                    {
                        refFile.Ordernum = info.Ordernum;
                    }

                    // The contents source is set before the file is marked as added.
                    refFile.Contents.SetSource(fileOld.Contents, context);
                    _dataContext.SetAddedState(refFile);

                    var refFileHelper = _dataContextHelper.RefFileHelper(refFile);
                    // Accesses come from the buffer entry when properties are copied and from the
                    // source file for a plain copy; none are copied for a version without
                    // CopyProperties.
                    if (info.CopyProperties == true)
                    {
                        if (info.RefFileAccesses.NullableAny())
                        {
                            foreach (var dueDep in info.RefFileAccesses)
                            {
                                await refFileHelper.AppendRefFileAccessAsync(dueDep, context.CancellationToken);
                            }
                        }
                    }
                    else if (!isVersion)
                    {
                        await refFileHelper.CopyRefFileAccessesAsync(fileOld, context.CancellationToken);
                    }
                    // For cabinet access modes on File or FileShared kinds, the project's author
                    // executor is given access after the accesses above, unless already listed.
                    // For FileShared the object id is looked up as a visa sign and the project is
                    // reached through it; for File it is looked up as the project itself.
                    if (refFile.AccessMode == FileAccessMode.Cabinet || refFile.AccessMode == FileAccessMode.CabinetAndDocStr)
                    {
                        if (refFile.RefFileType == FileKind.File || refFile.RefFileType == FileKind.FileShared)
                        {
                            IPrjRc prjRc = null;
                            if (refFile.RefFileType == FileKind.FileShared)
                            {
                                var prjVisaSign = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjVisaSign>(refFile.IsnObject, context.CancellationToken);
                                prjRc = await _dataContextHelper.GetEntityFromReferenceAsync(prjVisaSign, p => p.PrjRc, context.CancellationToken);
                            }
                            else
                            {
                                prjRc = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(refFile.IsnObject, context.CancellationToken);
                            }

                            if (prjRc != null)
                            {
                                // A project without an author executor gets no extra access entry.
                                var author = await _dataContextHelper.GetEntityAsync<IPrjExec>(context.CancellationToken, ("IsnPrj", prjRc.IsnPrj), ("IsAuthor", 1L));
                                if (author != null)
                                {
                                    if (!refFile.RefFileAccesses.Any(p => p.DueDep == author.DuePerson))
                                    {
                                        await refFileHelper.AppendRefFileAccessAsync(author.DuePerson, context.CancellationToken);
                                    }
                                }
                            }
                        }
                    }

                    // The EDS list is copied only when the buffer entry asks for it.
                    if (info.CopyEds == true)
                    {
                        await refFileHelper.CopyEdsListNewAsync(fileOld, context);
                    }
                }
            }

            // Raised only when no buffered file passed the copy-right check; the files staged so
            // far are then left unsaved.
            if (throwError)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("SFILE_13"); //Нет доступных документов для копирования (метод CopyRefFilesFromBuffer)
            }
            await _dataContext.SaveChangesAsync(_serviceProvider, context);

            // After the save, each new file is reloaded from the database so that its fields match
            // what was stored.
            foreach (var refFile in refFilesForReload)
            {
                await _dataContext.Entry(refFile).ReloadAsync(context.CancellationToken);
            }
        }

        /// <summary>
        /// Changes a record's weight column relative to the other records of its type that share
        /// its grouping fields, and returns the weight stored afterwards. The entity type must be
        /// registered in WeightChangeTypes, and a missing record throws ENTITY_NOT_FOUND.
        /// </summary>
        public async Task<long> ChangeRecordWeightAsync(string entityType, long isnObj, WeightChangeDirection direction,
            MiddlewareContextBase baseContext, string weightColumnName = null)
        {
            if (!_aspectLogicTypesMap.WeightChangeTypes.TryGetValue(entityType, out var weightLogic))
            {
                throw new InvalidOperationException(SystemErrors.WRONG_RECORD_TYPE_NAME);
            }

            var queryRecord = weightLogic.Query(_dataContext);
            var record = await queryRecord
                .Where(p => (long?)p[weightLogic.EntityPK] == isnObj)
                .AsNoTracking()
                .SingleOrDefaultAsync(baseContext.CancellationToken);

            if (record == null)
            {
                // The first character of the type name is dropped to form the resource name used
                // in the not-found message.
                var nameResource = entityType.Substring(1, entityType.Length - 1);
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND",
                    ResourceHelper<ResourceManagerWrapperDelo>.GetResourceName(nameResource));
            }

            if (string.IsNullOrEmpty(weightColumnName))
            {
                // An omitted column name takes the first configured column; an unknown name throws
                // WRONG_COLUMN_NAME.
                weightColumnName = weightLogic.ColumnsWithLogic.First().Key;
            }

            if (!weightLogic.ColumnsWithLogic.TryGetValue(weightColumnName, out var columnWithLogic))
            {
                throw new InvalidOperationException(SystemErrors.WRONG_COLUMN_NAME);
            }
            //если текущий инкрементируемый объект, то пересчет не нужен
            if (columnWithLogic != null &&
                columnWithLogic.ExcludeCondition != null &&
                columnWithLogic.ExcludeCondition(record))
            {
                return (long)record[weightColumnName];
            }
            // The record itself is excluded, and each grouping field narrows the query to records
            // with the same value as this record.
            queryRecord = queryRecord.Where(p => (long?)p[weightLogic.EntityPK] != isnObj);
            if (columnWithLogic != null && columnWithLogic.GroupingFields.NullableAny())
            {
                foreach (var groupingField in columnWithLogic.GroupingFields)
                {
                    queryRecord = queryRecord.Where(p => p[groupingField] == record[groupingField]);
                }
            }
            // ToMiddle takes the largest other weight not above the record's and sets the record
            // to it; ToBegin takes the smallest other weight not below it and sets the record one
            // higher. Example: weight 5 with others 3, 5 and 8 gives 5 for ToMiddle and 6 for
            // ToBegin. With no matching record, DefaultIfEmpty yields null and nothing is saved;
            // any other direction also leaves the weight unchanged.
            long? maxWeight = null;
            if (direction == WeightChangeDirection.ToMiddle)
            {
                maxWeight = await queryRecord
                    .Where(p => (long?)p[weightColumnName] <= (long?)record[weightColumnName])
                    .Select(p => (long?)p[weightColumnName])
                    .DefaultIfEmpty()
                    .MaxAsync(baseContext.CancellationToken);
            }
            else if (direction == WeightChangeDirection.ToBegin)
            {
                maxWeight = await queryRecord
                    .Where(p => (long?)p[weightColumnName] >= (long?)record[weightColumnName])
                    .Select(p => (long?)p[weightColumnName])
                    .DefaultIfEmpty()
                    .MinAsync(baseContext.CancellationToken);
            }
            if (maxWeight != null)
            {
                var context = MiddlewareHelper.CreateMutationContext(baseContext);
                // The record was read without tracking, so EnsureTracked comes before the
                // assignment and the save.
                _dataContext.EnsureTracked(record);
                record[weightColumnName] = maxWeight +
                                           (direction == WeightChangeDirection.ToBegin ? 1 : 0);
                await _dataContext.SaveChangesAsync(_serviceProvider, context);
            }
            return (long)record[weightColumnName];
        }


        /// <summary>
        /// Registers a document from a fully signed project. It does nothing for projects at stage
        /// 9, when the call already carries the register-from-project argument, when there are no
        /// Main visa signs, or when any Main visa sign lacks a RepDate or is not Signed. Business
        /// errors from building or saving are not rethrown: pending changes are cleared, a warning
        /// is logged and a protocol entry with the message is written. Other exceptions propagate.
        /// </summary>
        public async Task PrjAutoRegAsync(IPrjRc prjRc, IMiddlewareContext baseContext)
        {
            if(prjRc.PrjStage == 9) { // арх.
                return;
            }

            if (baseContext.ContainsKey<CustomArgumentRegisterDocFromPrj>())
            {
                return; // если пришли из рег. проекта - не регистрируем
            }

            var visaSignsMain = (await _dataContextHelper.GetCollectionAsync(prjRc,
                    p => p.PrjVisaSigns, baseContext.CancellationToken))
                .Where(p => p.Kind == VisaSignKind.Main);
            if (!visaSignsMain.Any())
            {
                return;
            }

            if (visaSignsMain.Any(p => !p.RepDate.HasValue || p.SignType != VisaSignSignType.Signed))
            {
                return;
            }

            var docRcBuilder = _serviceProvider.GetRequiredService<DocRcBuilder>();

            // Building uses its own base context for the current user and view; its UserData is
            // passed on to the registration save below.
            var context = MiddlewareHelper.CreateBaseContext(_dataContext, baseContext.GetDeloContext().User, true,
                baseContext.GetDeloContext().ViewContext, null, ExtProtOperationType.None, baseContext.CancellationToken);

            var now = await _dataContextHelper.DbDateTime.UtcNowAsync(baseContext.CancellationToken);

            // The document date is the local calendar date of the database time, marked as UTC
            // without shifting. Example: database time 23:30 UTC on a machine whose local time is
            // three hours ahead gives the next day's date at midnight, with kind Utc.
            DateTime docDate = DateTime.SpecifyKind(now.ToLocalTime().Date, DateTimeKind.Utc);

            // RegRcFromPrj and IsnLinkPrj link the built document to this project; the parameter
            // lists are passed to the builder as they stand.
            var parameters = new BuildDocRcArgs
            {
                DueDocgroup = prjRc.DueDocgroup,
                DocDate = docDate,
                RegRcFromPrj = true,
                IsnLinkPrj = prjRc.IsnPrj,
                PrjCopyParms = "SECURLEVEL,CONSISTS,PERSON_EXE,ANNOTAT,RUB,LINK,SND,VISA,SIGN,FILE,AR_VAL",
                PrjExecParms = "CAN_MANAGE_ENDORSE,CAN_MANAGE_SIGN,CAN_WORK_WITH_PRJ,CAN_MANAGE_EXEC,CAN_WORK_WITH_FILES",
                autoreg = 1,
                WithoutTempRc = true
            };

            IDocRc docRc;
            try
            {
                docRc = await docRcBuilder.BuildDocRcAsync(parameters, context);
            }
            catch (BusinessLogicException e)
            {
                // Clearing the change tracker drops everything the failed build staged on the
                // shared context before the protocol entry is written.
                _dataContext.ChangeTracker.Clear();
                _logger.LogWarning(e, "Попытка автоматической регистрации РКПД завершилась с ошибкой.");
                await _dataContextHelper.WriteProtAsync("P", "I", "I", "AUT", prjRc.IsnPrj, e.Message, cancellationToken: baseContext.CancellationToken);
                return;
            }

            foreach (var refFile in docRc.RefFiles)
            {
                _dataContext.EnsureTracked(refFile);
                // важно для того, чтобы ссылочные файлы не перезаписались
                refFile.RefFileType = null;
                refFile.IsnObject = null;
                refFile.IsnRefDoc = null;
                refFile.KindDoc = null;
                refFile.Owner = null;
                refFile.MainOwner = null;
            }

            // The document is staged as added and saved with a new mutation context carrying both
            // register-from-project arguments, including the argument type that the early return
            // above checks for.
            _dataContext.SetAddedState(docRc);
            var contextRcReg = MiddlewareHelper.CreateMutationContext(_dataContext, baseContext.GetDeloContext().User, false,
                baseContext.GetDeloContext().ViewContext, context.UserData, ExtProtOperationType.None, baseContext.CancellationToken);

            contextRcReg.AddArgument(new CustomArgumentRegisterDocFromPrj { isnPrj = (long)prjRc.IsnPrj });
            contextRcReg.AddArgument(new CustomArgumentRegisterDocFromPrjInternal());
            try
            {
                await _dataContext.SaveChangesAsync(_serviceProvider, contextRcReg);
                // On success the new document id is stored on the caller's context.
                baseContext.SetRegisterDocResult(docRc.IsnDoc);
            }
            catch (BusinessLogicException e)
            {
                _dataContext.ChangeTracker.Clear();
                _logger.LogWarning(e, "Попытка автоматической регистрации РКПД завершилась с ошибкой.");
                await _dataContextHelper.WriteProtAsync("P", "I", "I", "AUT", prjRc.IsnPrj, e.Message, cancellationToken: baseContext.CancellationToken);
            }
        }

        /// <summary>
        /// Adds a registered, drawing, visa or project document to the session's visited-node cache
        /// when the user can read it; other kinds are ignored. Project documents are checked
        /// through PrjRcSecurity, and the other accepted kinds through DocRcSecurity.
        /// </summary>
        public async Task RememberVisitedDuringSessionArgument(long isnDoc, long kindDoc, CancellationToken cancellationToken = default)
        {
            if (kindDoc != DocumentKind.RegisteredDocument && kindDoc != DocumentKind.DrawingDocument &&
                kindDoc != DocumentKind.VisaDocument && kindDoc != DocumentKind.ProjectDocument)
            {
                return;
            }
            if (kindDoc == DocumentKind.ProjectDocument)
            {
                var prjRc = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(isnDoc, cancellationToken);
                var canReadPrj = await _dataContextHelper.PrjRcSecurity(prjRc).CanReadAsync(cancellationToken);
                if (canReadPrj)
                {
                    _refLinkVisitedNodesHelper.AddToCache(prjRc);
                }
            }
            else
            {
                var docRc = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(isnDoc, cancellationToken);
                var canReadDoc = await _dataContextHelper.DocRcSecurity(docRc).CanReadAsync(cancellationToken);
                if (canReadDoc)
                {
                    _refLinkVisitedNodesHelper.AddToCache(docRc);
                }
            }
        }

        /// <summary>
        /// Deletes the session-store entry with the given key and reports whether one existed. The
        /// save is the plain SaveChangesAsync with only a cancellation token, not the middleware
        /// overload.
        /// </summary>
        public async Task<bool> DeleteWapiSessionStoreAsync(string valueId, MiddlewareContextBase baseContext)
        {
            var wapiSessionStore = await _dataContextHelper.GetWapiSessionStoreAsync(valueId, baseContext);
            if (wapiSessionStore != null)
            {
                _dataContext.SetDeletedState(wapiSessionStore);
                await _dataContext.SaveChangesAsync(baseContext.CancellationToken);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the entry for a new key, bound to the current session id parsed as a long, or
        /// updates the value of an existing one, then saves and returns the entity. long.Parse
        /// throws if the session id is not numeric.
        /// </summary>
        public async Task<IWapiSessionStore> WriteWapiSessionStoreAsync(string valueId, string value, MiddlewareContextBase baseContext)
        {
            var wst = await _dataContextHelper.GetWapiSessionStoreAsync(valueId, baseContext);
            if (wst == null)
            {
                wst = _dataContext.CreateWapiSessionStore();
                wst.ValueId = valueId;
                wst.IslSid = long.Parse(_dataContextHelper.GetBrirariaSessionId());
                _dataContext.SetAddedState(wst);
            }
            else
            {
                _dataContext.EnsureTracked(wst);
            }
            wst.Value = value;
            await _dataContext.SaveChangesAsync(baseContext.CancellationToken);
            return wst;
        }

        /// <summary>
        /// Deletes a registered document inside a transaction, throwing ENTITY_NOT_FOUND if it does
        /// not exist. Each flag becomes a custom argument on the mutation context: returnNum adds
        /// CustomArgumentUseDeletedNumbers, a non-empty specMode is passed as the only mode,
        /// regMode sets the save mode to registr, and a non-empty reason is attached.
        /// </summary>
        public async Task DeleteDocRcAsync(long isnDoc, string reason, bool returnNum, string specMode, bool regMode, MiddlewareContextBase baseContext)
        {
            var docRc = await _dataContext.DocRcs.AsNoTracking().Where(p => p.IsnDoc == isnDoc).SingleOrDefaultAsync(baseContext.CancellationToken);
            if(docRc == null)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND",
                        Resources.DocRc_name);
            }

            await _dataContext.RunUnderTransactionAsync(async () =>
            {
                var context = MiddlewareHelper.CreateMutationContext(baseContext);
                if (returnNum)
                {
                    context.AddArgument(new CustomArgumentUseDeletedNumbers());
                }
                if (!string.IsNullOrEmpty(specMode))
                {
                    context.AddArgument(new CustomArgumentRcDeleteSpecMode() { modes = new string[] { specMode } });
                }
                if (regMode)
                {
                    context.AddArgument(new CustomArgumentRcSaveMode() { rcSaveMode = "registr" });
                }
                if (!string.IsNullOrEmpty(reason))
                {
                    context.AddArgument(new CustomArgumentDocDeleteReason() { Reason = reason });
                }
                _dataContext.SetDeletedState(docRc);
                await _dataContext.SaveChangesAsync(_serviceProvider, context);
            }, baseContext.CancellationToken);
        }

        /// <summary>
        /// Deletes an entry from DocsDeleted and records the outcome in the external protocol.
        /// Success writes a Delete entry. Any exception, including one from that external protocol
        /// write, writes a FailDelete entry with the exception message and is then rethrown.
        /// </summary>
        public async Task EndRcAsync(long isnDoc, string reason, bool returnNum, MiddlewareContextBase baseContext)
        {
            var docDeleted = await _dataContext.DocsDeleted.AsNoTracking().Where(p => p.IsnDoc == isnDoc).SingleOrDefaultAsync(baseContext.CancellationToken);
            if (docDeleted == null)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND",
                        Resources.DocDeleted_name);
            }
            try
            {
                var context = MiddlewareHelper.CreateMutationContext(baseContext);
                if (returnNum)
                {
                    context.AddArgument(new CustomArgumentUseDeletedNumbers());
                }
                if (!string.IsNullOrEmpty(reason))
                {
                    context.AddArgument(new CustomArgumentDocDeleteReason() { Reason = reason });
                }
                _dataContext.SetDeletedState(docDeleted);
                await _dataContext.SaveChangesAsync(_serviceProvider, context);

                await DocRcWriteToExtProtAsync(isnDoc, docDeleted.DueDocgroup, docDeleted.FreeNum, docDeleted.DocDate.Value, null, _extProtService.Delete, baseContext.CancellationToken);
            }
            catch (Exception ex)
            {
                await DocRcWriteToExtProtAsync(isnDoc, docDeleted.DueDocgroup, docDeleted.FreeNum, docDeleted.DocDate.Value, ex.Message, _extProtService.FailDelete, baseContext.CancellationToken);
                throw;
            }
        }

        /// <summary>
        /// Restores a logically deleted document inside a transaction. It writes a protocol entry
        /// for each dossier link of the restored document and reports Update to the external
        /// protocol, or writes FailUpdate with the message before rethrowing.
        /// </summary>
        public async Task LogicalRestoreDocRcAsync(long isnDoc, MiddlewareContextBase baseContext)
        {
            var docDeleted = await _dataContext.DocsDeleted.AsNoTracking().Where(p => p.IsnDoc == isnDoc).SingleOrDefaultAsync(baseContext.CancellationToken);
            try
            {
                await _dataContext.RunUnderTransactionAsync(async () =>
                {
                    await _dataContextHelper.RcRestoreLogicAsync(isnDoc, baseContext.CancellationToken);

                    //подготовка протокола
                    var docRc = await _dataContext.DocRcs.Where(p => p.IsnDoc == isnDoc).Include(p => p.DosDocs).AsSplitQuery().AsNoTracking().SingleOrDefaultAsync(baseContext.CancellationToken);
                    // Protocol entries are flushed only when the document has dossier links, and
                    // the flush runs with rights verification off.
                    if (docRc.DosDocs.Any())
                    {
                        foreach (var dosDoc in docRc.DosDocs)
                        {
                            _protWrite.Write(dosDoc, "DOS", "U", "I", "STV", dosDoc.IsnDossier, null, "№ " + docRc.FreeNum, null);
                        }
                        var context = MiddlewareHelper.CreateMutationContext(baseContext);
                        context.SetVerifyRights(false);
                        await _protWrite.FlushAsync(context);
                    }
                    await DocRcWriteToExtProtAsync(isnDoc, docRc.DueDocgroup, docRc.FreeNum, docRc.DocDate, null, _extProtService.Update, baseContext.CancellationToken);
                });
            }
            catch (Exception ex)
            {
                await DocRcWriteToExtProtAsync(isnDoc, docDeleted.DueDocgroup, docDeleted.FreeNum, docDeleted.DocDate.Value, ex.Message, _extProtService.FailUpdate, baseContext.CancellationToken);
                throw;
            }

        }

        /// <summary>
        /// Logically deletes a registered document after a rights check: CanEditRegisterAsync in
        /// regMode, otherwise CanDeleteAsync. A non-empty specMode first collects the associated
        /// projects. DELETE_PRJ deletes every project sharing a batch with each of them; any other
        /// value returns each project to its executors, saves it and adds a return record with a
        /// fixed reason. The later steps run in one transaction, and the outcome is reported as
        /// Update, or FailUpdate with the message before rethrowing.
        /// </summary>
        public async Task LogicalDeleteDocRcAsync(long isnDoc, string reason, string specMode, bool regMode, MiddlewareContextBase baseContext)
        {
            _dataContextHelper.Init(baseContext);
            var docRc = await _dataContext.DocRcs.AsNoTracking().Where(p => p.IsnDoc == isnDoc).SingleOrDefaultAsync(baseContext.CancellationToken);
            if (docRc == null)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND",
                        Resources.DocRc_name);
            }
            var docRcSecurity = _dataContextHelper.DocRcSecurity(docRc);
            var right = regMode ? await docRcSecurity.CanEditRegisterAsync(baseContext.CancellationToken)
                                : await docRcSecurity.CanDeleteAsync(baseContext.CancellationToken);
            if (!right)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.DelRc);
            }
            var prjInDeletion = new List<IPrjRc>();
            var deleteLinkedPrj = specMode == "DELETE_PRJ";
            if (!string.IsNullOrEmpty(specMode))
            {
                prjInDeletion = await _dataContextHelper.GetSvModPrjRcAssosiatedWith(docRc, baseContext.CancellationToken);
            }
           
            try
            {
                await _dataContext.RunUnderTransactionAsync(async () =>
                {
                    var saveContext = MiddlewareHelper.CreateMutationContext(baseContext);

                    foreach (var prj in prjInDeletion)
                    {
                        if (deleteLinkedPrj)
                        {
                            var linkedPrjs = await _dataContext.PrjRcs.Where(p => p.IsnPrjBatch == prj.IsnPrjBatch).AsNoTracking().ToListAsync();
                            foreach (var linkedPrj in linkedPrjs)
                            {
                                _dataContext.SetDeletedState(linkedPrj);
                            }
                        }
                        else
                        {
                            await _dataContext.ReturnPrjExecAsync(prj, baseContext.CancellationToken);

                            await _dataContextHelper.PrjSaveAsync(prj.IsnPrj.Value, baseContext.CancellationToken);

                            var prjRet = _dataContext.CreatePrjReturn();
                            prjRet.IsnPrj = prj.IsnPrj;
                            prjRet.Reason = MutationLogicErrors.PRJ_RETURN_DOC_REASON;
                            _dataContext.SetAddedState(prjRet);
                        }
                    }

                    // Both inner arguments are set whichever branch ran, and this save comes
                    // before the dossier protocol and RcDeleteLogicAsync.
                    saveContext.AddArgument(new CustomArgumentDeletePrjRcInner());
                    saveContext.AddArgument(new CustomArgumentReturnPrjRcInner());
                    await _dataContext.SaveChangesAsync(_serviceProvider, saveContext);

                    //подготовка протокола
                    var dosDocs = await _dataContext.DosDocs.Where(p => p.IsnDoc == docRc.IsnDoc).AsNoTracking().ToListAsync(baseContext.CancellationToken);
                    if (dosDocs.Count > 0)
                    {
                        foreach (var dosDoc in dosDocs)
                        {
                            _protWrite.Write(dosDoc, "DOS", "U", "D", "STV", dosDoc.IsnDossier, null, "№ " + docRc.FreeNum, null);
                        }
                        var context = MiddlewareHelper.CreateMutationContext(baseContext);
                        context.SetVerifyRights(false);
                        await _protWrite.FlushAsync(context);
                    }

                    // The document itself is deleted logically only after the project changes and
                    // the dossier protocol are saved, all in the same transaction.
                    await _dataContextHelper.RcDeleteLogicAsync(docRc.IsnDoc.Value, reason, baseContext.CancellationToken);

                    await DocRcWriteToExtProtAsync(isnDoc, docRc.DueDocgroup, docRc.FreeNum, docRc.DocDate, null, _extProtService.Update, baseContext.CancellationToken);
                }, baseContext.CancellationToken);
            }
            catch (Exception ex)
            {
                await DocRcWriteToExtProtAsync(isnDoc, docRc.DueDocgroup, docRc.FreeNum, docRc.DocDate, ex.Message, _extProtService.FailUpdate, baseContext.CancellationToken);
                throw;
            }
        }

        /// <summary>
        /// Writes one external protocol entry for a document and flushes it at once. The message is
        /// EXTPROT_1 filled with the free number, the date as dd.MM.yyyy and the document group's
        /// classifier name, found through DocgroupCachingService. The act delegate chooses the kind
        /// of entry, and errorMessage is null on success.
        /// </summary>
        private async Task DocRcWriteToExtProtAsync(long isnDoc, string dueDocgroup, string freeNum, DateTime docDate, string errorMessage, Action<long, long?, long?, long?, string, string, string> act, CancellationToken ct)
        {
            var docgroup = await _dataContextHelper.DocgroupCachingService.GetDocgroupAsync(dueDocgroup, ct);
            act(1, isnDoc, null, null,
                string.Format(ExtProtMessages.EXTPROT_1, freeNum, docDate.ToString("dd.MM.yyyy"), docgroup.DocgroupCl.ClassifName), null, errorMessage);
            _extProtService.Flush();
        }
    }
}

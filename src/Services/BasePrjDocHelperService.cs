/*
 * Provides shared helpers for project and document records (IPrjRc, IDocRc): it fills in file
 * security defaults, copies attached files between owners, creates paired reference links and
 * copies additional attribute values. Derived classes supply per-docgroup defaults through
 * GetDefaultValue, and SetFileSecurityAsync reads its security level, access mode and access list
 * from there. CopyRefFiles passes each source file through CheckRefFileAsync, which applies the
 * target docgroup's extension and size limits and keeps running size totals in instance fields.
 * Files that pass are then built by AppendToRefFileAsync. Classifier tables come from the memory
 * cache and docgroups from DocgroupCachingService. Most new entities are only marked as added;
 * only the temp card path of CopyRefFiles saves, and it does so inside a scoped save.
 */
using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Caching;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services
{
    public abstract class BasePrjDocHelperService
    {
        protected readonly IServiceProvider ServiceProvider;
        protected readonly IDataContext DataContext;
        protected readonly DataContextHelperService DataContextHelper;
        protected readonly IMemoryCacheService<IDataContext> Cache;
        protected readonly DocgroupCachingService DocgroupCachingService;
        protected readonly ILogger Logger;

        public BasePrjDocHelperService(IDataContext dataContext, DataContextHelperService dataContextHelper, IMemoryCacheService<IDataContext> cache, DocgroupCachingService docgroupCachingService, IServiceProvider serviceProvider)
        {
            DataContext = dataContext;
            DataContextHelper = dataContextHelper;
            DocgroupCachingService = docgroupCachingService;
            ServiceProvider = serviceProvider;
            Cache = cache;

            // The logger is resolved with the BasePrjDocHelperService category, whatever the
            // derived type is.
            Logger = ServiceProvider.GetRequiredService<ILogger<BasePrjDocHelperService>>();
        }

        /// <summary>
        /// Running byte totals used by CheckRefFileAsync when a constraint is not one-file:
        /// _alreadyLoaded covers ePl and RefSignaturepages files, and _alreadyLoadedMain covers
        /// every other type. Only CheckRefFileAsync adds to them and nothing in this class sets
        /// them back, so a size limit spans every file checked through the same instance.
        /// </summary>
        private long _alreadyLoadedMain = 0;
        private long _alreadyLoaded = 0;

        /// <summary>
        /// The record kinds that the links of a project and a link without a target carry: a
        /// project (7) and a resolution (4), see <see cref="BaseDocKindDoc"/>.
        /// </summary>
        protected enum KindDoc : long
        {
            Prj = BaseDocKindDoc.Prj,
            Resolution = BaseDocKindDoc.Resolution,
        }

        /// <summary>
        /// Returns the numeric default that a derived class defines for a docgroup and a setting id
        /// such as SECURLEVEL_FILE, ACCESS_MODE_FILE or REF_FILE_ACCESS_LIST. Callers here treat
        /// zero or less as no default.
        /// </summary>
        protected abstract long GetDefaultValue(Docgroup docgroup, string id);

        protected DeloContext DeloContext => DataContextHelper.DeloContext;
        protected User User => DataContextHelper.User;

        protected async Task<string> GetSendPersonAsync(IContact contact, CancellationToken cancellationToken = default)
        {
            // With the user parameter off, an organization record (contact id equal to
            // organization id) that has no surname yields an empty string and never falls back to
            // duty or department.
            if (!User.UserParms.AddrWhoum() && contact.IsnContact == contact.IsnOrganiz && string.IsNullOrEmpty(contact.Surname))
            {
                return "";
            }

            if (!string.IsNullOrWhiteSpace(contact.Surname))
            {
                return contact.Surname;
            }

            if (string.IsNullOrWhiteSpace(contact.Surname))
            {
                // A live person record returns its own blank surname here. Only organization
                // records and deleted records go on to borrow a name from the organization's other
                // contacts.
                if (contact.IsnContact != contact.IsnOrganiz && contact.Deleted != 1)
                {
                    return contact.Surname;
                }

                var organizCl = await DataContextHelper.GetEntityFromReferenceAsync(contact, p => p.OrganizCl, cancellationToken);
                // Picks the contact of the same organization with the lowest Ordernum that is not
                // deleted, is not this contact and is not the organization record itself.
                var firstContact = (await DataContextHelper.GetCollectionAsync(organizCl, p => p.Contacts, cancellationToken))
                    .OrderBy(p => p.Ordernum)
                    .FirstOrDefault(p => p.Deleted != 1 && p.IsnContact != contact.IsnContact && p.IsnContact != p.IsnOrganiz);

                if (firstContact != null)
                {
                    return firstContact.Surname;
                }
            }

            // If no surname was borrowed, the text is built from duty and department. For example,
            // Department "Sales" and Duty "Head" give "Sales-Head"; with no duty the department
            // alone is returned, and it may be null.
            if (!string.IsNullOrWhiteSpace(contact.Duty))
            {
                return !string.IsNullOrWhiteSpace(contact.Department) ? $"{contact.Department}-{contact.Duty}" : contact.Duty;
            }

            return contact.Department;
        }

        protected async Task SetFileSecurityAsync(IRefFile refFile, Docgroup docgroup, long defaultSecurlevel, CancellationToken cancellationToken = default)
        {
            var securityCls = await Cache.GetOrCreateTableAsync<ISecurityCl>(cancellationToken);
            // Type 5 files never receive the docgroup access list. A file whose access mode was
            // already set, or is reset below, skips it as well.
            var onOriginal = refFile.RefFileType != 5;

            if (!refFile.Securlevel.HasValue || refFile.Securlevel == 0)
            {
                // Type 5 files ignore the docgroup default. For other types a positive docgroup
                // value wins over defaultSecurlevel; for example, docgroup 0 and defaultSecurlevel
                // 2 give level 2.
                var securlevel = refFile.RefFileType == 5 ? 0 : GetDefaultValue(docgroup, "SECURLEVEL_FILE");

                refFile.Securlevel = securlevel > 0 ? securlevel : defaultSecurlevel;
                // When neither source gives a positive level the method stops here, leaving access
                // mode and access entries as they were.
                if (refFile.Securlevel <= 0)
                {
                    return;
                }

                // Single throws unless exactly one classifier row has this level; the same holds
                // for the lookup further down.
                var securityCl = securityCls.Single(p => p.Securlevel == refFile.Securlevel);
                // If the level came from defaultSecurlevel rather than the docgroup, or its
                // classifier row is deleted, the access mode is reset to the docgroup default (or
                // 1) and any copied access entries are dropped.
                if (refFile.RefFileType != 5 && (securityCl.Deleted == 1 || securlevel == 0))
                {
                    var accessMode = GetDefaultValue(docgroup, "ACCESS_MODE_FILE");

                    refFile.AccessMode = (FileAccessMode)(accessMode > 0 ? accessMode : 1);
                    refFile.RefFileAccesses.Clear();
                    onOriginal = false;
                }
            }

            // An access mode that is already present, including one set just above, switches off
            // the default access list.
            if (refFile.AccessMode == null)
            {
                var accessMode = refFile.RefFileType == 5 ? 0 : GetDefaultValue(docgroup, "ACCESS_MODE_FILE");

                refFile.AccessMode = (FileAccessMode)(accessMode > 0 ? accessMode : 1);
            }
            else
            {
                onOriginal = false;
            }

            // For a confidential level, All and ViewDistributionsAndSetAccess narrow to SetAccess,
            // and ViewDistributionsAndWorkPersonal narrows to WorkPersonal; all other modes stay
            // as they are.
            if (securityCls.Single(p => p.Securlevel == refFile.Securlevel).Confidentional == 1)
            {
                switch (refFile.AccessMode)
                {
                    case FileAccessMode.All:
                    case FileAccessMode.ViewDistributionsAndSetAccess:
                        refFile.AccessMode = FileAccessMode.SetAccess;
                        break;

                    case FileAccessMode.ViewDistributionsAndWorkPersonal:
                        refFile.AccessMode = FileAccessMode.WorkPersonal;
                        break;
                }
            }

            // A mode above All that has no access entries gets the departments of the docgroup's
            // REF_FILE_ACCESS_LIST. It then gets the user's own department, unless that department
            // is already present.
            if ((refFile.AccessMode > FileAccessMode.All && !refFile.RefFileAccesses.Any()) && onOriginal)
            {
                var accessList = GetDefaultValue(docgroup, "REF_FILE_ACCESS_LIST");
                var refFileHelper = DataContextHelper.RefFileHelper(refFile);

                if (accessList > 0)
                {
                    foreach (var department in await DataContextHelper.GetDepartmentListItemsAsync(accessList, cancellationToken: cancellationToken, cacheUse: CacheUse.Normal))
                    {
                        await refFileHelper.AppendRefFileAccessAsync(department.Due, cancellationToken);
                    }
                }

                if (!string.IsNullOrEmpty(User.UserCl.DueDep) &&
                    !refFile.RefFileAccesses.Any(p => p.DueDep == User.UserCl.DueDep))
                {
                    await refFileHelper.AppendRefFileAccessAsync(User.UserCl.DueDep, cancellationToken);
                }
            }

            // A WorkPersonal mode that still has no access entries is stepped down to the
            // preceding FileAccessMode value, so this step depends on the enum's numeric order.
            if ((refFile.AccessMode == FileAccessMode.ViewDistributionsAndWorkPersonal || refFile.AccessMode == FileAccessMode.WorkPersonal) && !refFile.RefFileAccesses.Any())
            {
                refFile.AccessMode--;
            }
        }

        /// <summary>
        /// Walks up ParentResolution links starting from res itself and returns the first
        /// resolution whose kind is TempResolution. It returns null when res is null or the chain
        /// ends without one, and each step loads the parent through DataContextHelper.
        /// </summary>
        public async Task<IResolution> FindFirstResolutionAsync(IResolution res, CancellationToken cancellationToken = default)
        {
            var result = res;
            var wasFound = false;

            while (!wasFound)
            {
                if (result == null)
                {
                    wasFound = true;
                }
                else if (result != null && result.KindResolution == ResolutionKind.TempResolution)
                {
                    wasFound = true;
                }
                else
                {
                    result = await DataContextHelper.GetEntityFromReferenceAsync(result, p => p.ParentResolution, cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps the token in a new MiddlewareContextBase and always passes withoutTempRc as false,
        /// so calls made through this overload take the temp card path and log the warning.
        /// </summary>
        [Obsolete("Используйте метод с явной передачей MiddlewareContextBase")]
        public Task CopyRefFiles(IKeyedEntity copyTo, string dueDocgroup, IEnumerable<IRefFile> refFiles, CancellationToken cancellationToken = default,
            bool onlyAttachedEds = false)
        {
            return CopyRefFiles(copyTo, dueDocgroup, refFiles, new MiddlewareContextBase() { CancellationToken = cancellationToken },
                false, onlyAttachedEds);
        }
        /// <summary>
        /// Copies the given files onto copyTo and skips any file that fails the docgroup
        /// constraints. With withoutTempRc the copies are built in the current DataContext and left
        /// unsaved. Otherwise they are created and saved in a scoped context under a new temp card,
        /// then reloaded here.
        /// </summary>
        public async Task CopyRefFiles(IKeyedEntity copyTo, string dueDocgroup, IEnumerable<IRefFile> refFiles, MiddlewareContextBase context, bool withoutTempRc = false, bool onlyAttachedEds = false)
        {
            if (refFiles.Any())
            {
                if (!withoutTempRc)
                {
                    Logger.LogWarning("Параметр withoutTempRc должен быть true");
                }

                // The owner's interface picks the file type used for constraints and for
                // DontdelFlag. Patterns are tried in order, so an object that implements several
                // of these interfaces gets the first match.
                var refFileType = copyTo switch
                {
                    IPrjRc => 4,
                    IDocRc => 1,
                    IPrjVisaSign => 5,
                    IResolution => 2,
                    IReply => 3,
                    _ => throw new InvalidOperationException("Invalid CopyTo object: " + copyTo.GetDataContextMainInterface().FullName),
                };

                var newRefFiles = new List<IRefFile>();

                if (withoutTempRc)
                {
                    foreach (var refFileOld in refFiles)
                    {
                        // CheckRefFileAsync adds to the running size totals, so the order of
                        // refFiles decides which files still fit under a size limit.
                        if (await CheckRefFileAsync(dueDocgroup, refFileOld, refFileType, context.CancellationToken))
                        {
                            var refFile = DataContext.CreateRefFile();
                            refFile.RefFileType = refFileType;
                            refFile.Owner = copyTo;

                            await AppendToRefFileAsync(refFile, refFileType, DataContextHelper, refFileOld, context, onlyAttachedEds);
                            newRefFiles.Add(refFile);
                        }
                    }

                    if (newRefFiles.Count != 0)
                    {
                        // copyTo["RefFiles"] is replaced only when at least one file passed, so
                        // the owner's existing list stays in place otherwise.
                        copyTo["RefFiles"] = newRefFiles;
                    }
                }
                else
                {
                    // The mutation context carries User and the view context into the scoped save.
                    // The scoped DataContextHelperService is initialised with the caller's context
                    // before it is used.
                    var saveContext = MiddlewareHelper.CreateMutationContext(DataContext, User, DeloContext.ViewContext,
                        null, Constants.ExtProtOperationType.None, context.CancellationToken);

                    await DataContextHelper.SaveScopedChangesAsync(saveContext, async provider =>
                    {
                        var dataContext = provider.GetRequiredService<IDataContext>();
                        var dataContextHelper = provider.GetRequiredService<DataContextHelperService>();
                        dataContextHelper.Init(context);

                        foreach (var refFileOld in refFiles)
                        {
                            if (await CheckRefFileAsync(dueDocgroup, refFileOld, refFileType, context.CancellationToken))
                            {
                                var refFile = dataContext.CreateRefFile();
                                // Inside the temp card the copies are stored as Usual files with
                                // no Owner set, while the constraint checks and DontdelFlag still
                                // use the owner's type.
                                refFile.RefFileType = RefFileType.Usual;

                                await AppendToRefFileAsync(refFile, refFileType, dataContextHelper, refFileOld, saveContext, onlyAttachedEds);
                                newRefFiles.Add(refFile);
                            }
                        }

                        if (newRefFiles.Count != 0)
                        {
                            var tempRc = dataContext.CreateTempRc();

                            // The copies reach the scoped save through the temp card's RefFiles,
                            // and the same list objects are then put on copyTo.
                            tempRc.RefFiles = newRefFiles;
                            dataContext.SetAddedState(tempRc);

                            copyTo["RefFiles"] = newRefFiles;
                        }
                    });

                    // After the scoped save, each file on copyTo is reloaded through the outer
                    // DataContext so that it carries the values written by the scoped context.
                    foreach (var refFile in (IEnumerable<IRefFile>)copyTo["RefFiles"])
                    {
                        await DataContext.Entry(refFile).ReloadAsync(context.CancellationToken);
                    }
                }
            }
        }

        private async Task<bool> CheckRefFileAsync(string dueDocgroup, IRefFile refFileOld, long refFileType, CancellationToken cancellationToken = default)
        {
            // Path.GetExtension keeps the leading dot (for example ".pdf"), so entries in the
            // constraint list are compared with that dot included, ignoring case.
            var fileExtension = Path.GetExtension(refFileOld.Name);
            var constraint = await DocgroupCachingService.GetDgFileConstraintAsync(dueDocgroup, refFileType, cancellationToken);

            if (!string.IsNullOrEmpty(constraint.Extensions) &&
                !constraint.Extensions.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(fileExtension, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            // MaxSize is multiplied by 1024 before it is compared with Filesize, and a null
            // MaxSize means no size limit. With OneFile set each file is judged alone, so MaxSize
            // 100 admits files up to 102400.
            if (constraint.OneFile == 1)
            {
                if (constraint.MaxSize.HasValue && constraint.MaxSize * 1024 < refFileOld.Filesize)
                {
                    return false;
                }
            }
            else if (refFileType == RefFileType.ePl || refFileType == RefFileType.RefSignaturepages)
            {
                // The size is added before the comparison and stays in the total even when the
                // file is rejected, while a null Filesize adds 0. For example, with MaxSize 10
                // (10240), files of 6000 and 5000 give totals of 6000 (kept) and 11000 (rejected),
                // and a later file of 100 sees 11100 and is rejected too.
                _alreadyLoaded += refFileOld.Filesize ?? 0;
                if (constraint.MaxSize.HasValue && constraint.MaxSize * 1024 < _alreadyLoaded)
                {
                    return false;
                }
            }
            else
            {
                _alreadyLoadedMain += refFileOld.Filesize ?? 0;
                if (constraint.MaxSize.HasValue && constraint.MaxSize * 1024 < _alreadyLoadedMain)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the descriptive and access fields of fileOld onto refFile, followed by its access
        /// entries, its Eds list (limited by onlyAttachedEds) and its contents. It then marks
        /// refFile added in the helper's DataContext, which is the scoped one on the temp card
        /// path.
        /// </summary>
        private static async Task AppendToRefFileAsync(IRefFile refFile, long refFileType, DataContextHelperService dataContextHelper, IRefFile fileOld,
            MiddlewareContextBase context, bool onlyAttachedEds)
        {
            refFile.Description = fileOld.Description;
            refFile.Name = fileOld.Name;
            refFile.AccessMode = fileOld.AccessMode;
            refFile.Securlevel = fileOld.Securlevel;
            refFile.IsnFileType = fileOld.IsnFileType;
            refFile.Tag = fileOld.Tag;
            refFile.EpguFlag = fileOld.EpguFlag;
            refFile.IsHidden = fileOld.IsHidden;
            // DontdelFlag is copied only when RefFileHelper allows it for the owner's file type;
            // otherwise the new file keeps its own value.
            if (RefFileHelper.CanUseDontdelFlag(refFileType))
            {
                refFile.DontdelFlag = fileOld.DontdelFlag;
            }

            refFile.SendEnabled = fileOld.SendEnabled;
            refFile.ApplyEds = fileOld.ApplyEds;
            refFile.Category = fileOld.Category;
            refFile.IsnFileCategory = fileOld.IsnFileCategory;
            refFile.VersionNote = fileOld.VersionNote;
            refFile.Ordernum = fileOld.Ordernum;

            var refFileHelperService = dataContextHelper.RefFileHelper(refFile);
            await refFileHelperService.CopyRefFileAccessesAsync(fileOld, context.CancellationToken);
            await refFileHelperService.CopyEdsListNewAsync(fileOld, context, onlyAttachedEds);

            refFile.Contents.SetSource(fileOld.Contents, context);

            dataContextHelper.DataContext.SetAddedState(refFile);
        }

        /// <summary>
        /// Creates a link from owner to linked under classifier isnCllink and, when linked is
        /// given, a reverse link in linked's own list using the classifier's IsnPareLink. Returns
        /// null when the classifier is not found. Owners other than IPrjRc and IDocRc get no
        /// document id, kind or ordinal and are added to no list.
        /// </summary>
        protected async Task<IRefLink> AppendRefLinkAsync(IKeyedEntity owner, long? isnCllink, IKeyedEntity? linked, long? transparent,
            long? transparentPare, CancellationToken cancellationToken = default)
        {
            // The comparison is by reference, so the same entity passed as both owner and linked
            // is refused.
            if (linked != null && linked == owner)
            {
                throw new InvalidOperationException(SystemErrors.DocCannotRefLinkItself);
            }

            var links = await Cache.GetOrCreateTableAsync<ILinkCl>(cancellationToken);
            var link = links.FirstOrDefault(x => x.IsnLclassif == isnCllink);
            if (link == null)
            {
                return null;
            }

            var result = DataContext.CreateRefLink();

            result.LinkCl = link;

            switch (owner)
            {
                case IPrjRc p:
                    {
                        // A saved project whose link list is still empty first loads its stored
                        // links, bypassing the cache, so the new Ordernum follows the links that
                        // already exist.
                        if (p.IsnPrj != null && !p.RefLinks.Any())
                        {
                            p.RefLinks = await DataContextHelper.GetRefLinkListAsync(p, nameof(IPrjRc.IsnPrj),
                                (long)KindDoc.Prj, cancellationToken, cacheUse: CacheUse.NoCache);
                        }

                        result.KindDoc = (long)KindDoc.Prj;
                        result.IsnRefDoc = p.IsnPrj;
                        // Ordernum is the highest existing value plus one, so links 1, 2 and 5
                        // give 6. On an empty list Max returns null, so the result is 0 + 1 = 1.
                        result.Ordernum = (p.RefLinks.Max(x => x.Ordernum) ?? 0) + 1;
                        p.RefLinks.Add(result);
                        break;
                    }
                case IDocRc d:
                    {
                        if (d.IsnDoc != null && !d.RefLinks.Any())
                        {
                            d.RefLinks = await DataContextHelper.GetRefLinkListAsync(d, nameof(IDocRc.IsnDoc),
                                d.KindDoc, cancellationToken, cacheUse: CacheUse.NoCache);
                        }

                        result.KindDoc = d.KindDoc;
                        result.IsnRefDoc = d.IsnDoc;
                        result.Ordernum = (d.RefLinks.Max(x => x.Ordernum) ?? 0) + 1;
                        d.RefLinks.Add(result);
                        break;
                    }
            }

            result.IsnCllink = link.IsnLclassif.Value;
            // An explicit transparent argument wins; otherwise the classifier's own Transparent
            // value is used.
            result.Transparent = transparent ?? link.Transparent;

            // Without a linked record the link is non-transparent, points at kind 4 and gets empty
            // placeholder pare link and linked owner entities. It is returned without being marked
            // added.
            if (linked == null)
            {
                result.Transparent = 0;
                result.KindLinkedDoc = (long)KindDoc.Resolution;
                result.PareLink = DataContext.CreateRefLink();
                result.LinkedOwner = DataContext.CreateRefLinkOwner();

                return result;
            }

            var resultPare = DataContext.CreateRefLink();

            switch (linked)
            {
                case IDocRc linkedRc:
                    {
                        var linkedDocgroup = await DocgroupCachingService.GetDocgroupAsync(linkedRc.DueDocgroup, cancellationToken);

                        result.IsnLinkedDoc = linkedRc.IsnDoc;
                        result.KindLinkedDoc = linkedRc.KindDoc;

                        result.LinkedNum = DocPrjHelper.GetLinkDescription(linkedRc.FreeNum, linkedRc.DocDate, linkedDocgroup.DocgroupCl.ClassifName);

                        resultPare.IsnRefDoc = linkedRc.IsnDoc;
                        resultPare.KindDoc = linkedRc.KindDoc;

                        // The reverse link joins the linked document's list (loaded with the
                        // default cache use) at that list's next ordinal.
                        var refLinks = await DataContextHelper.GetRefLinkListAsync(linkedRc, nameof(IDocRc.IsnDoc), linkedRc.KindDoc, cancellationToken);
                        resultPare.Ordernum = (refLinks.Max(x => x.Ordernum) ?? 0) + 1;
                        refLinks.Add(resultPare);
                        break;
                    }
                case IPrjRc linkedRc:
                    {
                        var linkedDocgroup = await DocgroupCachingService.GetDocgroupAsync(linkedRc.DueDocgroup, cancellationToken);

                        result.IsnLinkedDoc = linkedRc.IsnPrj;
                        result.KindLinkedDoc = (long)KindDoc.Prj;

                        result.LinkedNum = DocPrjHelper.GetLinkDescription(linkedRc.FreeNum,
                            linkedRc.PrjDate, linkedDocgroup.DocgroupCl.ClassifName);

                        resultPare.IsnRefDoc = linkedRc.IsnPrj;
                        resultPare.KindDoc = (long)KindDoc.Prj;

                        var refLinks = await DataContextHelper.GetRefLinkListAsync(linkedRc, nameof(IPrjRc.IsnPrj), (long)KindDoc.Prj, cancellationToken);
                        resultPare.Ordernum = (refLinks.Max(x => x.Ordernum) ?? 0) + 1;
                        refLinks.Add(resultPare);
                        break;
                    }
            }

            // The reverse link uses the classifier named by IsnPareLink, and its transparency
            // comes from transparentPare or from that classifier.
            resultPare.IsnCllink = link.IsnPareLink;

            var linkPare = links.FirstOrDefault(x => x.IsnLclassif == link.IsnPareLink);

            resultPare.LinkCl = linkPare;
            resultPare.Transparent = transparentPare ?? linkPare.Transparent;

            // The reverse link points back at the owner, with a description built from the owner's
            // number, date and docgroup name.
            switch (owner)
            {
                case IPrjRc p:
                    {
                        resultPare.KindLinkedDoc = (long)KindDoc.Prj;
                        resultPare.IsnLinkedDoc = p.IsnPrj;

                        var docgroup = await DocgroupCachingService.GetDocgroupAsync(p.DueDocgroup, cancellationToken);
                        resultPare.LinkedNum = DocPrjHelper.GetLinkDescription(p.FreeNum, p.PrjDate, docgroup.DocgroupCl.ClassifName);

                        break;
                    }

                case IDocRc d:
                    {
                        resultPare.KindLinkedDoc = d.KindDoc;
                        resultPare.IsnLinkedDoc = d.IsnDoc;

                        var docgroup = await DocgroupCachingService.GetDocgroupAsync(d.DueDocgroup, cancellationToken);
                        resultPare.LinkedNum = DocPrjHelper.GetLinkDescription(d.FreeNum, d.DocDate, docgroup.DocgroupCl.ClassifName);
                        break;
                    }
            }

            result.PareLink = resultPare;
            // The owner-side link also records the reverse link's transparency in
            // SetTransparentPare.
            result.SetTransparentPare = resultPare.Transparent;

            // SingleOrDefault leaves LinkedOwner null when the query finds nothing and throws if
            // it finds more than one.
            result.LinkedOwner = await Queries.LinkedOwner(result, DataContext).SingleOrDefaultAsync(cancellationToken);

            DataContext.SetAddedState(result);

            return result;
        }

        /// <summary>
        /// Copies values from arValues into a new value record hung on a document or project,
        /// driven by the docgroup's ArDocgroups and their descriptors. A null arValues does
        /// nothing.
        /// </summary>
        protected async Task AppendArValuesAsync<T>(IKeyedEntity parentEntity, T? arValues, CancellationToken cancellationToken = default)
            where T : class, IKeyedEntity
        {
            if (arValues != null)
            {
                var docgroup = await DocgroupCachingService.GetDocgroupAsync((string)parentEntity["DueDocgroup"], cancellationToken);

                // If the docgroup has no ArDocgroups, no value record is created and an
                // unsupported parent type is not rejected either.
                if (docgroup.ArDocgroups.Any())
                {
                    IKeyedEntity? target;
                    Type mappedType;
                    switch (parentEntity)
                    {
                        case IDocRc docRc:
                            target = DataContext.CreateArRcValue();
                            // A saved parent is attached to tracking before the new value record
                            // is set on it and marked added.
                            if (docRc.IsnDoc != null)
                            {
                                DataContext.EnsureTracked(docRc);
                            }
                            docRc.ArRcValue = (IArRcValue)target;
                            DataContext.SetAddedState(docRc.ArRcValue);
                            mappedType = typeof(IArRcValue);
                            break;

                        case IPrjRc prjRc:
                            target = DataContext.CreateArPrjValue();
                            if (prjRc.IsnPrj != null)
                            {
                                DataContext.EnsureTracked(prjRc);
                            }
                            prjRc.ArPrjValue = (IArPrjValue)target;
                            DataContext.SetAddedState(prjRc.ArPrjValue);
                            mappedType = typeof(IArPrjValue);
                            break;

                        default:
                            throw new InvalidOperationException("The type " + parentEntity.GetType().Name + " is not supported.");
                    }

                    var arDescript = await DataContextHelper.ArDescriptCachingService.GetOrAddAsync(cancellationToken);

                    var dbModel = await DataContextHelper.GetDbModelAsync(cancellationToken);
                    var tableColumns = dbModel.GetTableColumns(typeof(T));
                    var mappedColumns = dbModel.GetTableColumns(mappedType);

                    foreach (var arDocgroup in docgroup.ArDocgroups)
                    {
                        // Every ArDocgroup must have a cached descriptor; a missing one throws and
                        // stops the copy partway.
                        if (!arDescript.ArDescriptsById.TryGetValue(arDocgroup.IsnArDescript!.Value, out var eArDescript))
                        {
                            throw new InvalidOperationException($"ArDescript not found (IsnArDescript = {arDocgroup.IsnArDescript!.Value})");
                        }

                        // Only descriptors with NoCopy 0 are copied. A value is copied only when
                        // both T's table and the target table have the column named from ApiName
                        // and GqlApiName, and the source value is not null. Any other column keeps
                        // the new record's default.
                        if (eArDescript.NoCopy == 0)
                        {
                            var name = eArDescript.ApiName.AsPropertyName(eArDescript.GqlApiName);

                            if (tableColumns.Contains(name) && mappedColumns.Contains(name) && arValues[name] != null)
                            {
                                target[name] = arValues[name];
                            }
                        }
                    }
                }
            }
        }
    }
}

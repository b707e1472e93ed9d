/*
 * Extension methods on DataContextHelperService that decide whether the current user may access an
 * object's files, count protocol records, find document templates, build per-entity security and
 * helper services, read session-store rows and assemble protocol tuples. The file-access check
 * fills in any missing security level, access mode and access list from the owning card, the
 * docgroup defaults and the cached security table. Only after that does it ask
 * HasFileSecurAccessInnerAsync. Most service factories go through GetServiceAsync with a
 * synchronous factory and wait on its Result, while the Async variants await it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Extensions;

public static partial class DataContextHelperServiceExtensions
{
    /// <summary>
    /// Returns the resolved security level, access mode and access list along with the verdict, so
    /// a caller can see the values that were actually checked. Kinds 7 and 595 read the project
    /// card, kinds 1, 2 and 3 the document card, and kind 4 a resolution and its document.
    /// </summary>
    public static async Task<SecurAccessResult> HasFileSecurAccessAsync(this DataContextHelperService dbHelper, long? isnObj, long kindObj, string dueDocgroup, long? securlevel, FileAccessMode? accessMode, IEnumerable<string> accesses, CancellationToken cancellationToken = default)
    {
        // At least one source of context is needed: the key locates the owning card, and without
        // it the docgroup lookup for kind 7 relies on dueDocgroup.
        if (isnObj == null && string.IsNullOrEmpty(dueDocgroup))
        {
            throw new InvalidOperationException("isnObj is null and dueDocgroup is empty.");
        }
        IPrjRc prjRc = null;
        IDocRc docRc = null;

        // Copied into a new list so the user's department can be added without touching the
        // caller's sequence; null becomes an empty list.
        var accessList = accesses != null ? accesses.ToList() : new List<string>();
        // For kinds 7 and 595 with a key, the project card is loaded and its DueDocgroup replaces
        // the one passed in.
        if (kindObj == 7 || kindObj == 595)
        {
            if (isnObj != null)
            {
                prjRc = await dbHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(isnObj, cancellationToken);
                dueDocgroup = prjRc.DueDocgroup;
            }
        }
        // Only kind 7 consults the docgroup's project defaults; the mode and list defaults apply
        // only when the caller gave no access mode.
        if (kindObj == 7)
        {
            var docgroup = await dbHelper.DocgroupCachingService.GetDocgroupAsync(dueDocgroup, cancellationToken);
            if (securlevel == null)
            {
                securlevel = docgroup.PrjDefaultValues.SecurlevelFile();
            }
            if (accessMode == null && docgroup.PrjDefaultValues.AccessModeFile() != null)
            {
                accessMode = docgroup.PrjDefaultValues.AccessModeFile();
                if (docgroup.PrjDefaultValues.RefFileAccessList() != null)
                {
                    // When the defaults name a reference list, the caller's access list is
                    // replaced entirely by the Due values of that list's departments.
                    var departments = await dbHelper.GetDepartmentListItemsAsync(docgroup.PrjDefaultValues.RefFileAccessList().Value, null, cancellationToken);
                    accessList = departments.Select(p => p.Due).ToList();
                }
                // The current user's department is appended at most once, so the user stays in the
                // list that is checked and returned.
                if (!string.IsNullOrEmpty(dbHelper.User.UserCl.DueDep) && !accessList.Contains(dbHelper.User.UserCl.DueDep))
                {
                    accessList.Add(dbHelper.User.UserCl.DueDep);
                }
            }
        }
        // A level of null or 0 counts as unset, and an unset level also forces copyAccess. For
        // example, securlevel 0 with any access mode gives copySecur and copyAccess both true.
        var copySecur = securlevel == null || securlevel == 0;
        var copyAccess = copySecur || accessMode == null || accessMode == FileAccessMode.NotSet;
        if (kindObj == 7 || kindObj == 595)
        {
            // For kinds 7 and 595 the level is copied only if the project card was loaded, which
            // needs a non-null key.
            if (copySecur && prjRc != null)
            {
                securlevel = prjRc.Securlevel;
            }
        }
        else if (kindObj == 1 || kindObj == 2 || kindObj == 3)
        {
            // Kinds 1, 2 and 3 load the document card by the same key and take its level when
            // copySecur is set.
            docRc = await dbHelper.GetEntityByPrimaryKeyAsync<IDocRc>(isnObj, cancellationToken);
            if (copySecur)
            {
                securlevel = docRc.Securlevel;
            }
        }
        else if (kindObj == 4)
        {
            var resolution = await dbHelper.GetEntityByPrimaryKeyAsync<IResolution>(isnObj, cancellationToken);
            docRc = await dbHelper.GetEntityFromReferenceAsync(resolution, p => p.DocRc, cancellationToken);
            // From here the key is the resolution's IsnRefDoc, so the inner check runs against
            // that key while kindObj stays 4.
            isnObj = resolution.IsnRefDoc;
            if (copySecur)
            {
                securlevel = docRc.Securlevel;
            }
        }
        if (copyAccess)
        {
            // FirstOrDefault returns the default value when no row has this level, so an unknown
            // or null level is not treated as confidential.
            var isConfidentional = (await dbHelper.Cache.GetOrCreateTableAsync<ISecurityCl>(cancellationToken)).Where(p => p.Securlevel == securlevel).Select(p => p.Confidentional).FirstOrDefault();
            if (isConfidentional == 1)
            {
                // A confidential level forces ReadWriteExecute only for the kinds listed; for any
                // other kind the mode is left as it was.
                if (kindObj == 1 || kindObj == 3 || kindObj == 2 || kindObj == 4 || kindObj == 7 || kindObj == 595)
                {
                    accessMode = FileAccessMode.ReadWriteExecute;
                }
            }
        }
        // With no key there is nothing to check against, so access is granted; otherwise the inner
        // check gets the resolved values.
        var hasRight = isnObj == null
            || await dbHelper.HasFileSecurAccessInnerAsync(isnObj.Value, kindObj, securlevel, accessMode, accessList, cancellationToken);
        return new SecurAccessResult
        {
            HasRight = hasRight,
            Securlevel = securlevel,
            AccessMode = accessMode,
            AccessList = accessList,
        };
    }

    /// <summary>
    /// Получить количество записей из tbExtProt.
    /// </summary>
    /// <param name="maxCount">Прервать проверку, когда записей станет больше заданного числа. Если null, то считаем количество записей всегда.</param>
    /// <param name="cancellationToken">The cancellation token</param>
    public static async Task<long> GetExtProtCountAsync(this DataContextHelperService dbHelper, int? maxCount = 0, CancellationToken cancellationToken = default)
    {
        // The count is delegated with no filter, keyed by the DbModeRec field name; maxCount is
        // passed through unchanged, with 0 as the default.
        return await dbHelper.GetCountAsync<IExtProt>(maxCount, null, nameof(IExtProt.DbModeRec), cancellationToken);
    }

    /// <summary>
    /// Loads only templates of the TemplateName category and returns the first whose Name or SaveAs
    /// equals name. List order decides between several matches, and null is returned for an empty
    /// name or no match.
    /// </summary>
    public static async Task<IDocTemplates> GetDocTemplateAsync(this DataContextHelperService dbHelper, string name, string due = null, bool isResource = false, CancellationToken cancellationToken = default)
    {
        var templList = await dbHelper.GetDocTemplatesAsync(BrirariaConstValues.DocTemplates.TemplateName, due, isResource, cancellationToken);

        IDocTemplates fileTempl = null;
        if (!string.IsNullOrEmpty(name) && templList.Count > 0)
        {
            foreach (var templ in templList)
            {
                if (name == templ.Name || name == templ.SaveAs)
                {
                    fileTempl = templ;
                    break;
                }
            }
        }
        return fileTempl;
    }

    public static async Task<List<IDocTemplates>> GetDocTemplatesAsync(this DataContextHelperService dbHelper, string categoryName, string due = null, bool isResource = false, CancellationToken cancellationToken = default)
    {
        var templList = new List<IDocTemplates>();
        // With isResource the due groups are fetched with the "docgroup" filter, otherwise without
        // it; no groups means an empty result and no template query.
        var dueGroups = await dbHelper.GetCachedEntityListAsync<IDueGroup>(isResource ? "docgroup" : null, due, null, cancellationToken);
        if (dueGroups.Count > 0)
        {
            var dueArray = dueGroups.Select(p => p.Due).ToArray();
            if (due != null)
            {
                // The given due is appended so that templates owned directly by it are found too,
                // not only those of its groups.
                dueArray = dueArray.Concat(new[] { due }).ToArray();
            }

            if (dueArray.Length > 0)
            {
                // The cache key is built from owner and rights, the category name and the due list.
                // Any change to what goes into the key changes which cached lists are shared
                // between calls.
                templList = (await dbHelper.ProlongCacheAsync<IDocTemplates>(DefaultHashKeyValues.GetDocTemplatesAsync, dbHelper.OwnerDue(), categoryName + ":" + string.Join(",", dueArray), dbHelper.IgnoreRights(), providingFunc: async ct =>
                {
                    // This query runs only when the prolonged cache has no list for the key.
                    return await dbHelper.DataContext.DocTemplates.Where(p => p.Categories == categoryName && dueArray.Contains(p.DueOwner))
                        .ToListFromCacheAsync(ct);
                }
                    , cancellationToken: cancellationToken))!;
            }
        }

        return templList;
    }

    /// <summary>
    /// GetServiceAsync receives the entity and a factory; this factory completes synchronously and
    /// the caller waits on Result. The service is built from the data context, the override and the
    /// user rights helper.
    /// </summary>
    public static DocRcSecurityService DocRcSecurity(this DataContextHelperService dataContextHelper, IDocRc docRc)
    {
        return dataContextHelper.GetServiceAsync(docRc, dch =>
        {
            var userRightsHelper = dch.UserRightsHelper();
            return Task.FromResult(new DocRcSecurityService(dch.DataContext, dch, dch.SecurityServiceOverride, userRightsHelper, dch.DbDateTime, docRc));
        }).Result;
    }

    /// <summary>
    /// The caller supplies the document card, and its security service is built first and passed
    /// into the resolution's service.
    /// </summary>
    public static ResolutionSecurityService ResolutionSecurity(this DataContextHelperService dataContextHelper, IResolution resolution, IDocRc docRc)
    {
        return dataContextHelper.GetServiceAsync(resolution, dch =>
        {
            var userRightsHelper = dch.UserRightsHelper();
            var docRcService = dch.DocRcSecurity(docRc);
            return Task.FromResult(new ResolutionSecurityService(dch, userRightsHelper, docRcService, resolution));
        }).Result;
    }

    /// <summary>
    /// Unlike the synchronous overload, this variant loads the document card through the
    /// resolution's reference itself and awaits the factory.
    /// </summary>
    public static async Task<ResolutionSecurityService> ResolutionSecurityAsync(this DataContextHelperService dataContextHelper, IResolution resolution, CancellationToken cancellationToken = default)
    {
        return await dataContextHelper.GetServiceAsync(resolution, async dch =>
        {
            var userRightsHelper = dch.UserRightsHelper();
            var docRc = await dch.GetEntityFromReferenceAsync(resolution, p => p.DocRc, cancellationToken);
            var docRcService = dch.DocRcSecurity(docRc);
            return new ResolutionSecurityService(dch, userRightsHelper, docRcService, resolution);
        });
    }

    /// <summary>
    /// Besides the rights helper, the project-card service is given the system-parameter caching
    /// service.
    /// </summary>
    public static PrjRcSecurityService PrjRcSecurity(this DataContextHelperService dataContextHelper, IPrjRc prjRc)
    {
        return dataContextHelper.GetServiceAsync(prjRc, dch =>
        {
            var userRightsHelper = dch.UserRightsHelper();
            return Task.FromResult(new PrjRcSecurityService(dch, userRightsHelper, dch.SysParmsCachingService, prjRc));
        }).Result;
    }

    public static DossierSecurityService DossierSecurity(this DataContextHelperService dataContextHelper, IDossier dossier)
    {
        return dataContextHelper.GetServiceAsync(dossier, dch =>
        {
            return Task.FromResult(new DossierSecurityService(dch, dossier));
        }).Result;
    }

    /// <summary>
    /// The helper factories from here on build their services from the helper's shared members plus
    /// the entity, without a rights helper.
    /// </summary>
    public static PrjRcHelperService PrjRcHelper(this DataContextHelperService dataContextHelper, IPrjRc prjRc)
    {
        return dataContextHelper.GetServiceAsync(prjRc, dch =>
        {
            return Task.FromResult(new PrjRcHelperService(dch.ServiceProvider, dch.DataContext, dch, dch.DocgroupCachingService, dch.CalendarCachingService, dch.Cache, prjRc));
        }).Result;
    }

    public static RefFileHelperService RefFileHelper(this DataContextHelperService dataContextHelper, IRefFile refFile)
    {
        return dataContextHelper.GetServiceAsync(refFile, dch =>
        {
            return Task.FromResult(new RefFileHelperService(dch.ServiceProvider, dch.DataContext, dch, refFile));
        }).Result;
    }

    public static DocRcHelperService DocRcHelper(this DataContextHelperService dataContextHelper, IDocRc docRc)
    {
        return dataContextHelper.GetServiceAsync(docRc, dch =>
        {
            return Task.FromResult(new DocRcHelperService(dch.DataContext, dch, dch.DocgroupCachingService, dch.Cache, dch.DbModelCachingService, dch.ServiceProvider, dch.DbDateTime, docRc));
        }).Result;
    }

    /// <summary>
    /// Both resolution helpers take the document card: this overload from the caller, and the Async
    /// one from the resolution's reference.
    /// </summary>
    public static ResolutionHelperService ResolutionHelper(this DataContextHelperService dataContextHelper, IResolution resolution, IDocRc docRc)
    {
        return dataContextHelper.GetServiceAsync(resolution, dch =>
        {
            return Task.FromResult(new ResolutionHelperService(dch, docRc, resolution));
        }).Result;
    }

    public static async Task<ResolutionHelperService> ResolutionHelperAsync(this DataContextHelperService dataContextHelper, IResolution resolution, CancellationToken cancellationToken = default)
    {
        return await dataContextHelper.GetServiceAsync(resolution, async dch =>
        {
            var docRc = await dch.GetEntityFromReferenceAsync(resolution, p => p.DocRc, cancellationToken);
            return new ResolutionHelperService(dch, docRc, resolution);
        });
    }

    /// <summary>
    /// The buffer-folder, template-card and user-audit security services are built like the
    /// document-card one, from the helper, a rights helper and the entity.
    /// </summary>
    public static BufFolderSecurityService BufFolderSecurity(this DataContextHelperService dataContextHelper, IBufFolder bufFolder)
    {
        return dataContextHelper.GetServiceAsync(bufFolder, dch =>
        {
            var userRightsHelper = dch.UserRightsHelper();
            return Task.FromResult(new BufFolderSecurityService(dch, userRightsHelper, bufFolder));
        }).Result;
    }

    public static TempRcSecurityService TempRcSecurity(this DataContextHelperService dataContextHelper, ITempRc tempRc)
    {
        return dataContextHelper.GetServiceAsync(tempRc, dch =>
        {
            var userRightsHelper = dch.UserRightsHelper();
            return Task.FromResult(new TempRcSecurityService(dch, userRightsHelper, tempRc));
        }).Result;
    }

    public static UserAuditSecurityService UserAuditSecurity(this DataContextHelperService dataContextHelper, IUserAudit userAudit)
    {
        return dataContextHelper.GetServiceAsync(userAudit, dch =>
        {
            var userRightsHelper = dch.UserRightsHelper();
            return Task.FromResult(new UserAuditSecurityService(dch, userRightsHelper, userAudit));
        }).Result;
    }

    public static ReestrNewHelperService ReestrNewHelper(this DataContextHelperService dataContextHelper, IReestrNew reestr)
    {
        return dataContextHelper.GetServiceAsync(reestr, dch =>
        {
            return Task.FromResult(new ReestrNewHelperService(reestr, dch, dch.DataContext));
        }).Result;
    }

    public async static Task<IWapiSessionStore> GetWapiSessionStoreAsync(this DataContextHelperService dbHelper, string valueId, MiddlewareContextBase baseContext)
    {
        // Only a session id that parses as a long is used. Otherwise null is returned without a
        // query, and a query that matches no row also returns null.
        if (long.TryParse(dbHelper.GetBrirariaSessionId(), out var lSid))
        {
            // Matches both the value id and the session id; AsNoTracking keeps the returned row
            // out of the context's change tracking.
            return await dbHelper.DataContext.WapiSessionStores.Where(p => p.ValueId == valueId).Where(p => p.IslSid == lSid).AsNoTracking().FirstOrDefaultAsync(baseContext.CancellationToken);
        }
        return null;
    }

    /// <summary>
    /// Builds the resolution text this way: for an item it is the formatted item number; otherwise
    /// it is the department name plus the resolution date, unless it is a resolution project. The
    /// date uses the dd.MM.yyyy format. The source text combines the document's FreeNum, its date
    /// and the docgroup name; type 114 and kind 1 are returned as fixed values.
    /// </summary>
    public static async Task<(long type, long? isnSource, string res, long kind, long? isnRefDoc, string source)> ExtProtResolutionInfo(this DataContextHelperService dch, IResolution resolution, CancellationToken ct = default)
    {
        var docRc = await dch.GetEntityFromReferenceAsync(resolution, p => p.DocRc, ct);
        var docgroup = await dch.GetDocgroupAsync(docRc.DueDocgroup, ct);
        var department = await dch.GetDepartmentAsync(resolution.Due, ct);
        var res = resolution.IsItem() ? string.Format(ExtProtMessages.ITEM, resolution.ItemNumber) : department.Dep.ClassifName + (resolution.IsResProject() ? "" : (" " + resolution.ResolutionDate.Value.ToString("dd.MM.yyyy")));
        var source = string.Format(ExtProtMessages.EXTPROT_1, docRc.FreeNum, docRc.DocDate.ToString("dd.MM.yyyy"), docgroup.DocgroupCl.ClassifName);
        return (114, resolution?.IsnResolution, res, 1, resolution?.IsnRefDoc, source);
    }

    /// <summary>
    /// Finds the project card behind any keyed entity and returns a null type, the project key as
    /// source and its registration number as text.
    /// </summary>
    public static async Task<(long? type, long? isnSource, string res)> ExtProtPrjRcInfo<T>(this DataContextHelperService dch, T entity, CancellationToken ct = default) where T : IKeyedEntity
    {
        var prjRc = await dch.GetPrjRcFromEntityAsync(entity, ct);
        var res = prjRc.RegNumber;
        return (null, prjRc.IsnPrjDoc, res);
    }
}

/*
 * Builds a document's number string from its group's template. The template is split into pieces,
 * and each piece is turned into text taken from the document, its linked records, departments,
 * dossiers or cached classifiers; the texts are joined in order. Pieces that cannot be filled are
 * recorded in the inherited Unresolved collection, which each CalcFreeNumAsync call clears first,
 * so overlapping calls on one instance share that state. The "{2#}", "{3#}" and "{C}" pieces also
 * work out a running counter over linked documents and store it on the reference link through a
 * scoped save, so computing a number can write to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Caching;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using structuresModel = Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Template resolver for DocRc documents, built on NumcreationBase, whose DataContext,
    /// DataContextHelper, Cache and Unresolved members it uses throughout.
    /// </summary>
    public class NumcreationDocRcHelperService : NumcreationBase
    {
        /// <summary>
        /// Passes the data context, helper and memory cache straight to the base class; it adds no
        /// state of its own.
        /// </summary>
        public NumcreationDocRcHelperService(IDataContext dataContext, DataContextHelperService dataContextHelper,IMemoryCacheService<IDataContext> cache) : base(dataContext, dataContextHelper, cache)
        {
        }
        
        /// <summary>
        /// Returns the template itself unchanged when it is null or empty. Otherwise each piece is
        /// resolved by CalcTemplateItemAsync, in template order, and the results are joined with no
        /// separator.
        /// </summary>
        public async Task<string> CalcFreeNumAsync(IDocRc docRc, IDocgroupCl docgroupCl, CancellationToken cancellationToken = default)
        {
            string shablon = docgroupCl.Shablon;
            if (string.IsNullOrEmpty(shablon))
            {
                return docgroupCl.Shablon;
            }

            // Cleared before resolving so that only problems from this template remain; the item
            // resolvers and ResolveLinkTemplateAsync add to it.
            Unresolved.Clear();
            List<string> result =
                await ParseFreeNum.Split(shablon).SelectAsync(CalcTemplateItemAsync, docRc, docgroupCl, cancellationToken).ToListAsync(cancellationToken);
            return string.Join("", result);
        }

        /// <summary>
        /// Maps one template piece to its text. Asterisks are removed only for matching against the
        /// known codes. A piece that matches no case, such as literal text, falls through to the
        /// default handler after the switch, and that handler receives the piece with its
        /// asterisks.
        /// </summary>
        private async Task<string> CalcTemplateItemAsync(string s, IDocRc docRc, IDocgroupCl docgroupCl, CancellationToken cancellationToken = default)
        {
            
            IRefLink foundLink = null;
            IDocRc foundDocRc = null;
            switch (s.Replace("*", ""))
            {
                // Needs the document's own free number; if it is empty, the field name is reported
                // as unresolved.
                case "{@}":
                    if (string.IsNullOrEmpty(docRc.FreeNum))
                    {
                        return UnresolvedResult(Resources.DocRc_FreeNum_name);
                    }
                    return docRc.FreeNum;
                // Needs a non-zero order number, but once that holds it prefers an existing free
                // number. For example, order number 15 with an empty free number gives "15".
                case "{@2}":
                    if (docRc.OrderNum == null || docRc.OrderNum == 0)
                    {
                        return UnresolvedResult(Resources.DocRc_OrderNum_name);
                    }

                    {
                        if (!string.IsNullOrEmpty(docRc.FreeNum))
                        {
                            return docRc.FreeNum;
                        }

                        return docRc.OrderNum.ToString();
                    }
                case "{1}":
                    return docgroupCl.DocgroupIndex;
                case "{2}":
                case "{E}":
                    if (docRc.OrderNum == null || docRc.OrderNum == 0)
                    {
                        return UnresolvedResult(Resources.DocRc_OrderNum_name);
                    }

                    return docRc.OrderNum.ToString();

                // A null or zero nomenclature key counts as unresolved. Otherwise the nomenclature
                // record is loaded through the reference, and if it is missing the piece is null.
                case "{3}":
                    if (docRc.IsnNomenc == null || docRc.IsnNomenc==0)
                    {
                        return UnresolvedResult(Resources.DocRc_IsnNomenc_name);
                    }

                    return (await DataContextHelper
                        .GetEntityFromReferenceAsync<IDocRc, INomenklCl>(docRc, p => p.NomenklCl, cancellationToken,
                            CacheUse.Normal))?.NomNumber;
                // Uses the first signer by Ordernum, ignoring entries already marked Deleted in
                // the current context, so pending removals do not affect the number. The index
                // comes from the Dep of that person's department.
                case "{4}":
                    IEnumerable<IDocSign> dss =
                        await DataContextHelper.GetCollectionAsync<IDocRc, IDocSign>(docRc, p => p.DocSigns,
                            cancellationToken, false, CacheUse.Normal);
                    IDocSign duePerson = dss.Where(p => DataContext.Entry(p).State != EntityState.Deleted).OrderBy(d => d.Ordernum).FirstOrDefault();
                    if (duePerson == null)
                    {
                        return  UnresolvedResult(Resources.DocSign_DuePerson_name);
                    }
                    Department department =
                        await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(duePerson.DuePerson, cancellationToken);
                    return await GetDepartmentIndexAsync(department.Dep,cancellationToken);
                // Same lookup as "{4}", but over the executors collection.
                case "{5}":
                    IEnumerable<IDocExe> dexs =
                        await DataContextHelper.GetCollectionAsync<IDocRc, IDocExe>(docRc, p => p.DocExes,
                            cancellationToken, false, CacheUse.Normal);
                    IDocExe docExe = dexs.Where(d => DataContext.Entry(d).State != EntityState.Deleted).OrderBy(d => d.Ordernum).FirstOrDefault();
                    if (docExe == null)
                    {
                        return UnresolvedResult(Resources.DocExe_DuePerson_name);
                    }
                    Department department2 =
                        await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(docExe.DuePerson, cancellationToken);
                    return await GetDepartmentIndexAsync(department2.Dep,cancellationToken);
                // Anonymous and collective flags take priority over the letter's citizen, in that
                // order.
                case "{6}":
                    if (docRc.Anonim == 1)
                    {
                        return Resources.Anonim;
                    }

                    if (docRc.Iscollective == 1)
                    {
                        return Resources.Collective;
                    }
                    IRefLetter refLetter =
                        (await DataContextHelper.GetCollectionAsync<IDocRc, IRefLetter>(docRc, p => p.RefLetters,
                            cancellationToken, false, CacheUse.Normal)).Where(p => DataContext.Entry(p).State != EntityState.Deleted).OrderBy(d => d.Ordernum).FirstOrDefault();
                    ICitizen citizen = await DataContextHelper
                        .GetEntityFromReferenceAsync<IRefLetter, ICitizen>(refLetter, p => p.Citizen, cancellationToken,
                            CacheUse.Normal);
                    // A space is appended before taking the first character, so an empty or null
                    // surname gives " ", which Trim turns into an empty string instead of failing.
                    // For example, "Abc" gives "A". With no citizen the piece is empty.
                    return citizen != null ? (citizen.CitizenSurname + " ").Substring(0, 1).Trim() : string.Empty;
                case "{7}":
                    // Returns the security index of the classifier row whose level equals the
                    // document's; with no match the result is null.
                    return (await Cache.GetOrCreateTableAsync<ISecurityCl>(cancellationToken)).Where(p => p.Securlevel == docRc.Securlevel).Select(p => p.SecIndex).FirstOrDefault();
                case "{8}":
                    // Keeps everything from the fourth character of the year, which for a
                    // four-digit year is its last digit.
                    return docRc.DocDate.Year.ToString().Substring(3);
                case "{9}":
                    return await ResolveLinkTemplateAsync(docRc, "9", cancellationToken);
                case "{A}":
                    return await ResolveLinkTemplateAsync(docRc, "A", cancellationToken);
                case "{B}":
                    return await ResolveLinkTemplateAsync(docRc, "B", cancellationToken);
                case "{C}":
                    return await ResolveLinkTemplateAsync(docRc, "C", cancellationToken);
                // Marks a head document; its number always ends in the fixed suffix "-(0)-0".
                case "{1#}":
                    return SPEC_SUFFIX;
                // Finds the first link whose target document's group template contains "{1#}". It
                // then makes sure the link has a counter and builds the number from the target's
                // free number, with its trailing "-(n)-m" removed. For example, target "12-(0)-0"
                // with counter 3 gives "12-(3)-0".
                case "{2#}":
                    (foundLink, foundDocRc) = await FillRefLinkAndLinkedDocAsync(docRc, cancellationToken, "{1#}");
                    if (foundLink == null)
                    {
                        return UnresolvedResult(Resources.RefLink_name);
                    }

                    await CountSpecialLinksAsync(docRc, foundLink, "{2#}", cancellationToken);
                    return $"{SpecPrefix(SPEC_2_PREFIX, foundDocRc.FreeNum)}-({foundLink.RegCount})-0";
                // Like "{2#}", but the target may also be a "{2#}" document, so a chain can hang
                // off either kind.
                case "{3#}":
                    (foundLink, foundDocRc) = await FillRefLinkAndLinkedDocAsync(docRc, cancellationToken, "{1#}", "{2#}");
                    if (foundLink == null)
                    {
                        return UnresolvedResult(Resources.RefLink_name);
                    }

                    await CountSpecialLinksAsync(docRc, foundLink, "{3#}", cancellationToken);
                    return $"{SpecPrefix(SPEC_2_PREFIX, foundDocRc.FreeNum)}-({foundLink.RegCount})-0";
                // For KindDoc 1, takes the number of the first non-deleted output correspondent
                // and reports it as unresolved if there is none. Other kinds use the sender number
                // or an empty string.
                case "{D}":
                    if (docRc.KindDoc == 1)
                    {
                        IRefCorresp refCorresp =
                            (await DataContextHelper.GetCollectionAsync<IDocRc, IRefCorresp>(docRc, p => p.RefCorresps,
                                    cancellationToken, false, CacheUse.Normal))
                                .Where(p => DataContext.Entry(p).State != EntityState.Deleted && p.CorrespKind == CorrespKind.Output)
                                .OrderBy(d => d.Ordernum).FirstOrDefault();
                        if (refCorresp != null && !string.IsNullOrEmpty(refCorresp.CorrespNum))
                        {
                            return refCorresp.CorrespNum;
                        }

                        return UnresolvedResult(Resources.RefCorresp_CorrespNum_name);
                    }

                    return docRc.SenderNum ?? string.Empty;
                // First tries the dossier of the document's first dossier entry. If that gives no
                // free number, it falls back to the dossier of the project this document is being
                // registered from.
                case "{N}":
                    string freeNum = string.Empty;
                    IEnumerable<IDosDoc> dosDocs =
                        await DataContextHelper.GetCollectionAsync<IDocRc, IDosDoc>(docRc, p => p.DosDocs,
                            cancellationToken, false, CacheUse.Normal);
                    if (!EnumerableExtensions.IsNullOrEmpty(dosDocs))
                    {
                        IDossier dossier = await DataContextHelper.GetEntityFromReferenceAsync<IDosDoc, IDossier>(dosDocs.First(), p=>p.Dossier, cancellationToken, CacheUse.Normal);
                        if (dossier != null && !string.IsNullOrEmpty(dossier.FreeNum))
                        {
                            freeNum= dossier.FreeNum;
                        }
                    }

                    if (!string.IsNullOrEmpty(freeNum))
                    {
                        return freeNum;
                    }
                    
                    // This fallback applies only when the call context carries a
                    // project-registration argument with a positive project key.
                    if (DataContextHelper.Context.TryGetValue<CustomArgumentRegisterDocFromPrj>(out CustomArgumentRegisterDocFromPrj customPrj)
                        && customPrj.isnPrj>0)
                    {
                        IPrjRc prjRc =
                            await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(customPrj.isnPrj,
                                cancellationToken, CacheUse.Normal);
                        IDosPrj dosPrj =
                            await DataContextHelper.GetEntityFromReferenceAsync<IPrjRc, IDosPrj>(prjRc,
                                p => p.DosPrj, cancellationToken,CacheUse.Normal);
                        if (dosPrj == null)
                        {
                            return string.Empty;
                        }

                        IDossier dossier =  await DataContextHelper.GetEntityFromReferenceAsync<IDosPrj, IDossier>(dosPrj, p => p.Dossier, cancellationToken,CacheUse.Normal);
                        if (dossier == null || string.IsNullOrEmpty(dossier.FreeNum))
                        {
                            return string.Empty;
                        }
                        
                        DossierSecurityService dossierSecurity = DataContextHelper.DossierSecurity(dossier);
                        // The project dossier's number is used only if the current user owns the
                        // dossier or may edit its documents; otherwise the empty freeNum is
                        // returned.
                        if (await dossierSecurity.IsOwnerAsync(cancellationToken) || await dossierSecurity.CanEditDocsAsync(cancellationToken))
                        {
                            return dossier.FreeNum;
                        }
                    }
        
                    return freeNum;
                // Uses the department linked to the current user card; if there is none, it is
                // reported as unresolved.
                case "{F}":
                    IDepartment department3 = await DataContextHelper.GetLinkedOrganizDepForCurrentCardAsync(cancellationToken);
                    if (department3 == null)
                    {
                        return UnresolvedResult(Resources.DepartmentCurrentCardDep);
                    }

                    return department3.DepartmentIndex;
                // Same department-index lookup as "{4}", over the addressees collection.
                case "{G}":
                    IEnumerable<IDocWho> docWho =
                        await DataContextHelper.GetCollectionAsync<IDocRc, IDocWho>(docRc, p => p.DocWho,
                            cancellationToken, false, CacheUse.Normal);
                    IDocWho dwh = docWho.Where(p => DataContext.Entry(p).State != EntityState.Deleted).OrderBy(d => d.Ordernum).FirstOrDefault();
                    if (dwh == null)
                    {
                        return UnresolvedResult(Resources.DocWho_name);
                    }
                    Department department4 = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(dwh.DuePerson, cancellationToken);
                    return await GetDepartmentIndexAsync(department4.Dep, cancellationToken);
            }

            // Its return value is not used; the call completes before the synchronous default
            // handler runs.
            await DataContextHelper.GetSysParmsAsync(cancellationToken);
            return DataContextHelper.DocRcFunctions.NumcreationDefaultTemplateItem(s, docRc);
        }
        
        /// <summary>
        /// Captures everything before a trailing "-(digits)-digits" group; SpecPrefix uses it to
        /// drop an earlier counter from a free number.
        /// </summary>
        static private readonly Regex SPEC_2_PREFIX = new Regex(@"(.*)-\(\d+\)-\d+$", RegexOptions.Compiled);
        private const string SPEC_SUFFIX = "-(0)-0";

        /// <summary>
        /// Walks the document's non-deleted reference links by Ordernum. It skips links with no
        /// target, targets that are not DocRc kinds, targets that fail to load and targets without
        /// a docgroup. It returns the first link whose target's group template contains any of
        /// elems, or a pair of nulls if none does.
        /// </summary>
        private async Task<(IRefLink foundLink, IDocRc foundDocRc)> FillRefLinkAndLinkedDocAsync(IDocRc docRc, CancellationToken cancellationToken = default, params string[] elems)
        {
            foreach (IRefLink rl in (await DataContextHelper.GetRefLinkListAsync(docRc, "IsnDoc",docRc.KindDoc, cancellationToken, CacheUse.Normal)).Where(
                    p => DataContext.Entry(p).State != EntityState.Deleted).OrderBy(d => d.Ordernum))
            {
                if (rl.IsnLinkedDoc == null || !DocPrjHelper.IsDocRcKindDoc(rl.KindLinkedDoc))
                {
                    continue;
                }

                IDocRc linkedDoc =
                    await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(rl.IsnLinkedDoc, cancellationToken,
                        CacheUse.Normal);
                if (linkedDoc == null)
                {
                    continue;
                }

                Docgroup linkedDG = await DataContextHelper.GetDocgroupAsync(linkedDoc.DueDocgroup, cancellationToken);
                if (linkedDG == null)
                {
                    continue;
                }

                if (elems.Any(elem => linkedDG.DocgroupCl.Shablon?.Contains(elem) == true))
                {
                    return (rl, linkedDoc);
                }
            }

            return (null, null);
        }

        /// <summary>
        /// Does nothing if the link already has a non-zero RegCount, so a counter, once assigned,
        /// is reused on later recalculations.
        /// </summary>
        private async Task CountSpecialLinksAsync(IDocRc docRc, IRefLink foundLink, string elem, CancellationToken cancellationToken = default)
        {
            if (foundLink.RegCount == null || foundLink.RegCount == 0)
            {
                // Посчитаем число документов по данному признаку связи от головного
                int count = 0;
                // Counts other documents whose group template is exactly elem and which link to
                // the same target document, with the same target kind. This document's own links
                // are excluded by key.
                count = await DataContextHelper.DataContext.DocRcs.Where(
                        rc => rc.IsnDoc != docRc.IsnDoc
                              && rc.DocgroupCl.Shablon == elem
                              && DataContext.RefLinks.Any(rl => (rl.IsnRefDoc == rc.IsnDoc
                                                                && rl.KindDoc == rc.KindDoc
                                                                && rl.IsnLinkedDoc == foundLink.IsnLinkedDoc
                                                                && rl.KindLinkedDoc == foundLink.KindLinkedDoc))
                              )
                    .CountAsync(cancellationToken);
                // Adding one gives this document the next position. For example, two earlier
                // sibling documents give counter 3.
                count = count + 1;
                await UpdateRegCountAsync(docRc, foundLink, count,cancellationToken);
            }
        }

        /// <summary>
        /// Stores cnt on refLink and resets every other non-deleted link of this document that has
        /// a non-zero RegCount back to 0. Afterwards refLink is the only link of the document that
        /// carries a counter.
        /// </summary>
        private async Task UpdateRegCountAsync(IDocRc docRc, IRefLink refLink, int cnt, CancellationToken cancellationToken = default)
        {
            IEnumerable<IRefLink> refLinkLinks =await DataContextHelper.GetRefLinkListAsync(docRc, "IsnDoc", docRc.KindDoc, cancellationToken, CacheUse.Normal);

            // Materialized before the save, so the filter uses entry states in the outer context
            // rather than in the scoped one.
            var refLinks = refLinkLinks.Where(p =>
                DataContext.Entry(p).State != EntityState.Deleted && p != refLink && p.RegCount != null && p.RegCount != 0).ToList();

            DeloContext delo = DataContextHelper.Context.GetDeloContext();

            // Builds the mutation context for the scoped save from the current user and the Delo
            // view context.
            var mutationContext = MiddlewareHelper.CreateMutationContext(DataContextHelper.DataContext, DataContextHelper.User,
                false, viewContext: delo.ViewContext, cancellationToken: cancellationToken);

            // The changes are made inside the scoped callback, on that scope's data context. Each
            // entity is attached there first, so the updates are tracked and saved by that scope.
            await DataContextHelper.SaveScopedChangesAsync(mutationContext, (provider) =>
            {
                var dataContext = provider.GetRequiredService<IDataContext>();

                dataContext.EnsureTracked(refLink);
                foreach (var link in refLinks)
                {
                    dataContext.EnsureTracked(link);
                    link.RegCount = 0;
                }

                refLink.RegCount = cnt;
                
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Returns the part before a trailing "-(n)-m" counter, or the input unchanged if there is
        /// none. For example, "AB-(2)-0" gives "AB" and "AB" gives "AB".
        /// </summary>
        private static string SpecPrefix(Regex prefixRE,string freeNum)
        {
            var m=prefixRE.Match(freeNum ?? string.Empty);
            if (!m.Success)
            {
                return freeNum;
            }

            return m.Groups[1].Value;
        }
        
        /// <summary>
        /// Resolves the link pieces "9", "A", "B" and "C" from the first matching reference link.
        /// It throws if the document's docgroup cannot be loaded.
        /// </summary>
        private async Task<string> ResolveLinkTemplateAsync(IDocRc docRc, string elem, CancellationToken cancellationToken = default)
        {
            Docgroup docgroup = await DataContextHelper.GetDocgroupAsync(docRc.DueDocgroup, cancellationToken);
            if (docgroup == null)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.NUMCREATION_INIT_EXEPTION,docRc.DueDocgroup));
            }

            IEnumerable<IShablonDetail> details =await DataContextHelper.GetCollectionAsync<IDocgroupCl,IShablonDetail>(docgroup.DocgroupCl, p=>p.ShablonDetails,cancellationToken,false,CacheUse.Normal);
            // Template details with construction type "L" for this element limit which link
            // classifiers are accepted. With no such details, any link type is accepted.
            long?[] linkTypes = (from d in details
                                where d.Element.Trim() == elem && d.ConstrType == "L"
                                select d.IsnLclassif).ToArray();

            IEnumerable<IRefLink> dbLinks = await DataContextHelper.GetRefLinkListAsync(docRc, "IsnDoc",docRc.KindDoc, cancellationToken, CacheUse.Normal);

            // Except for "9", which only needs the link type, the link must point to a document.
            IRefLink refLink = dbLinks
                .OrderBy(rls => rls.Ordernum)
                .FirstOrDefault(rls => DataContext.Entry(rls).State != EntityState.Deleted
                                       && (linkTypes.Length == 0 || linkTypes.Any(lt => lt == rls.IsnCllink))
                                       && (elem == "9" || rls.IsnLinkedDoc != null));
            if (refLink == null)
            {
                // The absence of a link is reported as unresolved only if a detail of construction
                // type "R" exists for this element; otherwise the piece is simply empty.
                if (details.Any(d => d.Element.Trim() == elem && d.ConstrType == "R"))
                {
                    Unresolved.Add(Resources.RefLink_name);
                }

                return string.Empty;
            }
            
            if (elem == "9")
            {
                // Returns the index of the link's classifier. SingleOrDefault throws if the cache
                // holds more than one row with that key.
                var linkCl = (await Cache.GetOrCreateTableAsync<ILinkCl>(cancellationToken))
                    .Where(p => p.IsnLclassif == refLink.IsnCllink).SingleOrDefault();
                return linkCl != null ? linkCl.LinkIndex : string.Empty;
            }

            IDocRc linkDoc =
                await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(refLink.IsnLinkedDoc, cancellationToken,
                    CacheUse.Normal);
            if (linkDoc == null)
            {
                return string.Empty;
            }
            
            switch (elem)
            {
                case "A":       
                    return linkDoc.FreeNum;
                case "B":       
                    // A null or non-positive order number on the linked document gives an empty
                    // string.
                    return linkDoc.OrderNum > 0 ? linkDoc.OrderNum.ToString() : string.Empty;
                default:        
                    // Case "C": the counter of this document among the documents linked to the
                    // same target.
                    var regCount = await GetRegCountAsync(docRc, refLink, linkDoc, cancellationToken);
                    return regCount.ToString();
            }
        }
        
        /// <summary>
        /// Returns the stored counter when it is non-zero. Otherwise it counts the target
        /// document's links that use the paired link classifier and point to DocRc kinds other than
        /// this document, adds one, and stores the result. For example, two such links give 3.
        /// </summary>
        private async Task<long?> GetRegCountAsync(IDocRc docRc, IRefLink refLink, IDocRc linkDoc, CancellationToken cancellationToken = default)
        {
            if (refLink.RegCount !=null && refLink.RegCount!=0)
            {
                return refLink.RegCount;
            }
            // Stays -1 when the classifier is not in the cache, and then no link matches in the
            // count below.
            long isnPareLink = -1;
            ILinkCl linkCl = (await Cache.GetOrCreateTableAsync<ILinkCl>(cancellationToken)).Where(p => p.IsnLclassif == refLink.IsnCllink).SingleOrDefault();
            if (linkCl!=null)
            {
                isnPareLink = linkCl.IsnPareLink;
            }

            var linkLinks = await DataContextHelper.GetRefLinkListAsync(linkDoc, "IsnDoc", linkDoc.KindDoc, cancellationToken, CacheUse.Normal);
            int count = linkLinks.Count(l => l.IsnCllink == isnPareLink && DocPrjHelper.IsDocRcKindDoc(l.KindLinkedDoc)  && (l.IsnLinkedDoc != docRc.IsnDoc))
                + 1;
            
            
            // Persisting the counter means later calls take the early return above and keep the
            // same value.
            await UpdateRegCountAsync(docRc, refLink, count, cancellationToken);
            return count;
        }
    }
}

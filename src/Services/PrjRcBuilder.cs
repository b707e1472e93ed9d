/*
 * Builds a new version of a project record from an existing one found by its key, copying its
 * fields, executors, visas, rubrics, addressees, reference links and additional values, and its
 * files unless told otherwise. The caller's context supplies the user, sets up the helper service
 * and decides whether rights are checked. The new record joins the original's batch with the next
 * version number. Source rows are read without tracking, and each copied child is created through
 * the data context and explicitly marked as added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services;

public partial class PrjRcBuilder
{
        /// <summary>
        /// The visa flags and key lists are only passed on to CopyPrjVisaSignsAsync. A withoutFiles
        /// value of true skips file copying, while null or false copies files. The user and helper
        /// services are stored in fields on each call, so they reflect the most recent call.
        /// </summary>
        public async Task<IPrjRc> BuildPrjRcVersionAsync(
            long isnPrj,
            bool copySecondaryVisa,
            bool? withoutFiles,
            bool? withoutTempRc,
            IEnumerable<long> isnPrjVisaSigns,
            MiddlewareContextBase context,
            bool copyAllVisa = false,  
            bool copyAllOldVisa = false,
            IEnumerable<long> isnPrjVisaSignsOld = null)
        {
            _user = context.GetDeloContext().User;
            // Init receives this context before any helper is taken from the service. The rights
            // helper and the security service below are both obtained from it.
            _dataContextHelperService.Init(context);
            _userRightsHelperService = _dataContextHelperService.UserRightsHelper();

           // The original is loaded without tracking, so later assignments to its collections are
           // not written back. SingleOrDefault throws if more than one row matches the key.
           IPrjRc originalPrjRc = await _dataContext.PrjRcs
                       .Include(p => p.ArPrjValue)
                       .Include(p => p.DosPrj).ThenInclude(p => p.Dossier)
                       .Where(p => p.IsnPrj == isnPrj)
                       .AsNoTracking()
                       .SingleOrDefaultAsync(context.CancellationToken);

            if (originalPrjRc == null)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_54");
            }

            //Нужно для тестов, для ПОСЛЕ 55
            if (context.GetVerifyRights() != false)
            {
                // Rights are enforced whenever GetVerifyRights is not exactly false, so a null
                // result still triggers the checks. Reading is checked first, then work with the
                // project, and each failure raises its own business error.
                PrjRcSecurityService security = _dataContextHelperService.PrjRcSecurity(originalPrjRc);

                if (!await security.CanReadAsync(context.CancellationToken))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_76");
                }

                if (!await security.CanWorkWithPrjAsync( context.CancellationToken))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_66");
                }
            }


            // The new record is created before the helper so that every helper call below adds
            // data to this record, not to the original.
            IPrjRc prjRc = _dataContext.CreatePrjRc();
            _prjRcHelperService = _dataContextHelperService.PrjRcHelper(prjRc);

            // Takes the highest version in the batch and adds one. For stored versions 1, 2 and 3
            // the result is 4. An empty result becomes null through DefaultIfEmpty, then 0 through
            // the coalesce, giving 1.
            long prjVersion = (await _dataContext.PrjRcs
                       .Where(p => p.IsnPrjBatch == originalPrjRc.IsnPrjBatch)
                       .Select(p => p.PrjVersion)
                       .DefaultIfEmpty()
                       .MaxAsync(context.CancellationToken) ?? 0) + 1;

            prjRc.IsnPrjBatch = originalPrjRc.IsnPrjBatch;
            // Stage and current flag are reset rather than copied from the original.
            prjRc.IsnPrjStage = 1; //Документ на согласовании
            prjRc.PrjStage = 1; //Документ на согласовании
            prjRc.CurrentFlag = 1; //Актуальная версия документа
            prjRc.PrjVersion = prjVersion;
            prjRc.DueDocgroup = originalPrjRc.DueDocgroup;
            prjRc.FreeNum = originalPrjRc.FreeNum;
            prjRc.OrderNum = originalPrjRc.OrderNum;
            prjRc.PrjDate = originalPrjRc.PrjDate;
            prjRc.PlanDate = originalPrjRc.PlanDate;
            prjRc.Securlevel = originalPrjRc.Securlevel;
            prjRc.EDocument = originalPrjRc.EDocument;
            prjRc.Consists = originalPrjRc.Consists;
            prjRc.Specimen = originalPrjRc.Specimen;
            prjRc.Annotat = originalPrjRc.Annotat;
            prjRc.Note = originalPrjRc.Note;
            prjRc.IsnNomenkl = originalPrjRc.IsnNomenkl;
            //#123304 Нужно для правильного склонения
            prjRc.IsnDocvid = originalPrjRc.IsnDocvid;
            prjRc.AutoReg = originalPrjRc.AutoReg;
            prjRc.ApplyVisaEds = originalPrjRc.ApplyVisaEds; //24_177
            prjRc.ApplySignEds = originalPrjRc.ApplySignEds; //24_177
            prjRc.ApplyExecEds = originalPrjRc.ApplyExecEds; //24_177
            prjRc.DelAfterReg = originalPrjRc.DelAfterReg;
            // Only stored records of the batch are listed, so the new unsaved version is not among
            // them.
            prjRc.PrjRcVersions = await _dataContext.PrjRcs
                       .Where(p => p.IsnPrjBatch == prjRc.IsnPrjBatch)
                       .AsNoTracking()
                       .ToListAsync(context.CancellationToken);

            // Executors are read in Ordernum order, so the copies are added in the same order.
            List<IPrjExec> execs = await _dataContext.PrjExecs
                       .Include(p => p.Person)
                       .Where(p => p.IsnPrj == isnPrj)
                       .OrderBy(p => p.Ordernum)
                       .AsNoTracking()
                       .ToListAsync(context.CancellationToken);

            // The dossier link is carried over only when the original has one.
            if (originalPrjRc.DosPrj != null)
            {
                _prjRcHelperService.AddDosPrj(originalPrjRc.DosPrj.Dossier);
            }

            foreach (IPrjExec p in execs)
            {
                IPrjExec exec = _dataContext.CreatePrjExec();

                exec.DuePerson = p.DuePerson;
                exec.IsExec = p.IsExec;
                exec.FolderFlag = p.FolderFlag;
                exec.Ordernum = p.Ordernum;
                exec.IsAuthor = p.IsAuthor;
                exec.AddInfo = p.AddInfo;
                // This permission is computed by CanManageApproval, while the other permissions
                // are copied unchanged.
                exec.CanManageApproval = CanManageApproval(p);
                exec.CanManageExec = p.CanManageExec;
                exec.CanWorkWithFiles = p.CanWorkWithFiles;
                exec.CanWorkWithPrj = p.CanWorkWithPrj;
                exec.CanManageEndorse = p.CanManageEndorse;
                exec.CanManageSign = p.CanManageSign;
                exec.CanManageProcess = p.CanManageProcess;
                exec.Person = p.Person;

                prjRc.PrjExecs.Add(exec);
                _dataContext.SetAddedState(exec);
            }

            // Runs only after every executor copy has been added to the new record, and it
            // receives the original's key.
            await RecompileExecsAsync(prjRc, isnPrj, context.CancellationToken);
            
            await CopyPrjVisaSignsAsync(originalPrjRc, prjRc, copyAllOldVisa, isnPrjVisaSignsOld, copyAllVisa, isnPrjVisaSigns, 
                copySecondaryVisa, withoutTempRc, context);

            //Обнаружена NullPointer. Связто с тем, что слишком сложный запрос. Оптимизировал так, чтобы ошибка больше не обнаруживалась    
            originalPrjRc.PrjRefRubrics = await _dataContext.PrjRefRubrics
                .Where(x => x.IsnRefPrj == originalPrjRc.IsnPrj)
                .AsNoTracking()
                .OrderBy(x => x.Ordernum)
                .ToListAsync(context.CancellationToken);

            originalPrjRc.PrjRefSends = await _dataContext.PrjRefSends
                .Where(x => x.IsnRefDoc == originalPrjRc.IsnPrj)
                .AsNoTracking()
                .OrderBy(x => x.Ordernum)
                .ToListAsync(context.CancellationToken);
            
            foreach (IPrjRefRubric prjRefRubric in originalPrjRc.PrjRefRubrics)
            {
                await _prjRcHelperService.AppendPrjRefRubricAsync(prjRefRubric, context.CancellationToken);
            }
            
            foreach (IPrjRefSend prjRefSend in originalPrjRc.PrjRefSends)
            {
                await _prjRcHelperService.AppendPrjRefSendAsync(prjRefSend, context.CancellationToken);
            }
            
            var refLinks = await 
                Queries.RefLinks(originalPrjRc, _dataContext)
                .AsNoTracking()
                .OrderBy(x => x.Ordernum)
                .ToListAsync(context.CancellationToken);

            // The link classifier table is fetched once from the cache and searched for each link.
            // If no classifier matches, LinkCl stays null.
            IEnumerable<ILinkCl> linkCls = await _dataContextHelperService.Cache.GetOrCreateTableAsync<ILinkCl>(context.CancellationToken);
            
            foreach (IRefLink link in refLinks)
            {
                IRefLink newLink = _dataContext.CreateRefLink();

                newLink.KindDoc = link.KindDoc;
                newLink.KindLinkedDoc = link.KindLinkedDoc;
                newLink.IsnLinkedDoc = link.IsnLinkedDoc;
                newLink.Transparent = link.Transparent;
                newLink.LinkedNum = link.LinkedNum;
                newLink.Ordernum = link.Ordernum;
                newLink.IsnCllink = link.IsnCllink;
                newLink.UrlStr = link.UrlStr;
                newLink.LinkCl = linkCls.FirstOrDefault(p => p.IsnLclassif == link.IsnCllink);

                // Runs one query for each link. SingleOrDefault throws if the link has more than
                // one paired link.
                link.PareLink = await Queries.PareLink(link, _dataContext)
                    .AsNoTracking()
                    .SingleOrDefaultAsync(context.CancellationToken);

                if (link.PareLink != null)
                {
                    IRefLink pareLink = _dataContext.CreateRefLink();

                    pareLink.KindDoc = link.PareLink.KindDoc;
                    pareLink.KindLinkedDoc = link.PareLink.KindLinkedDoc;
                    pareLink.IsnRefDoc = link.PareLink.IsnRefDoc;
                    pareLink.Transparent = link.PareLink.Transparent;
                    pareLink.LinkedNum = link.PareLink.LinkedNum;
                    pareLink.Ordernum = link.PareLink.Ordernum;
                    pareLink.IsnCllink = link.PareLink.IsnCllink;
                    pareLink.UrlStr = link.PareLink.UrlStr;
                    pareLink.LinkCl = linkCls.FirstOrDefault(p => p.IsnLclassif == link.PareLink.IsnCllink);

                    // The new link records the paired link's transparency as well as holding the
                    // copy of the pair.
                    newLink.SetTransparentPare = pareLink.Transparent;
                    newLink.PareLink = pareLink;

                    newLink.LinkedOwner = await Queries.LinkedOwner(link, _dataContext)
                        .AsNoTracking()
                        .SingleOrDefaultAsync(context.CancellationToken);
                }
                else
                {
                    // When no pair exists, an empty link and an empty owner are assigned, so both
                    // properties are always set on the copy.
                    newLink.PareLink = _dataContext.CreateRefLink();
                    newLink.LinkedOwner = _dataContext.CreateRefLinkOwner();
                }

                prjRc.RefLinks.Add(newLink);
                _dataContext.SetAddedState(newLink);
            }

            // The additional values come from the collection included when the original was
            // loaded.
            await _prjRcHelperService.AppendArValuesAsync(originalPrjRc.ArPrjValue, context.CancellationToken);
            
            if (withoutFiles != true)
            {
                // A null withoutTempRc counts as false here.
                await _prjRcHelperService.CopyRefFilesFromPrjRcAsync(originalPrjRc, context, withoutTempRc == true, true);
            }

            // The new version is returned with all copied children attached and marked as added.
            return prjRc; 
        }
}

/*
 * Restores an older, non-current version of an approval project as the new current version of its
 * batch. It loads the requested row and its dossier link, rejects a missing or already-current
 * row, and finds the batch's current row. When rights verification is on, it checks the caller
 * against that current row. It then bumps the version, marks the row current, appends a restore
 * note cut to the column length, copies the current row's reference links, and rebuilds executors
 * through RecompileExecsAsync.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services;

public partial class PrjRcBuilder
{
    /// <summary>
    /// Делает из переданного внутреннего проекта основного исполнителя. То есть делает из свой прототип и создает новый.
    /// </summary>
    /// <param name="isnPrj">Идентификатор проекта, от которого отталкиваемся в блокировки проектов.ы</param>
    /// <param name="context">Контекст выполнения операции.</param>
    /// <returns>Копия внутреннего проекта с новыми связями в БД.</returns>
    public async Task<IPrjRc> RestorePrjRcAsync(long isnPrj, MiddlewareContextBase context)
    {
        // These instance fields are set again on every call, so the object holds state for this
        // call only.
        _user = context.GetDeloContext().User;
        _dataContextHelperService.Init(context);
        _userRightsHelperService = _dataContextHelperService.UserRightsHelper();

        // The row is loaded without change tracking, so the edits below change a detached object.
        var prjRc = await _dataContext.PrjRcs.AsNoTracking()
            .Include(q => q.DosPrj!)
            .ThenInclude(q => q.Dossier!)
            .SingleOrDefaultAsync(p => p.IsnPrj == isnPrj, context.CancellationToken);
        if (prjRc == null)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_54");
        }

        // A row already flagged current cannot be restored, and the error reports its number and
        // date.
        if (prjRc.CurrentFlag == 1)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_48", prjRc.FreeNum, prjRc.PrjDate.ToString("dd.MM.yyyy"));
        }
            
        // Only the call matters here, because its result is discarded.
        await _docgroupCachingService.GetDocgroupAsync(prjRc.DueDocgroup!, context.CancellationToken);
        
        _prjRcHelperService = _dataContextHelperService.PrjRcHelper(prjRc);
        // The suffix is built before PrjVersion is overwritten, so it names the version being
        // restored, not the new number.
        var restoreString = " " + string.Format(Briraria.Delo.Platform.Storage.Model.Localization.BusinessNames.Restore, prjRc.PrjVersion);
        
        // Получаем актуальный исполнитель.
        var actualRc = await _dataContext.PrjRcs.AsNoTracking().Where(
                                                            p => p.IsnPrjBatch == prjRc.IsnPrjBatch && p.CurrentFlag == 1)
            .SingleOrDefaultAsync(context.CancellationToken);
        // SingleOrDefault throws if the batch has more than one current row; having none gives the
        // same error as a missing project.
        if (actualRc == null)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_54");
        }
            
        //Проверяем есть ли права на поиск и может ли работать с проектом
        if (context.GetVerifyRights() != false)
        {
            // Rights are checked on the batch's current row, not on the row being restored, and
            // the check is skipped only when the verify flag is false.
            var prjRcSecurityService = _dataContextHelperService.PrjRcSecurity(actualRc);
            // ReSharper disable once InvertIf
            if (!(await prjRcSecurityService.CanReadAsync(context.CancellationToken)))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_76");
            }

            if (!(await prjRcSecurityService.CanWorkWithPrjAsync(context.CancellationToken)))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_66");
            }
        }

        // Начинаем клонирование листа согласования.
        prjRc.PrjVersion = actualRc.PrjVersion + 1;

        prjRc.CurrentFlag = 1;
        // A null or empty note becomes "" so that the suffix can be appended.
        if (string.IsNullOrEmpty(prjRc.Note))
        {
            prjRc.Note = "";
        }

        prjRc.Note += restoreString;
        var maxLength = Convert.ToInt32((await _dataContextHelperService.GetDbModelAsync(context.CancellationToken)).GetColumnLengthByTypeAndColumnName(
                                                                   typeof(IPrjRc), nameof(IPrjRc.Note)));
        // For example, with a column length of 255 and a 260-character note, only the first 255
        // characters are kept, which may cut off part of the suffix.
        if (prjRc.Note.Length > maxLength)
        {
            prjRc.Note = prjRc.Note.Substring(0, maxLength);
        }

        // The links are taken from the current row, in Ordernum order, untracked.
        var refLinks = await Queries.RefLinks(actualRc, _dataContext)
                                         .Include(p => p.LinkCl)
                                         .OrderBy(p => p.Ordernum).AsNoTracking().ToListAsync(context.CancellationToken);
        var links = await _dataContextHelperService.Cache.GetOrCreateTableAsync<ILinkCl>(context.CancellationToken);

        foreach (var refLink in refLinks)
        {
            refLink.PareLink = await Queries.PareLink(refLink, _dataContext).AsNoTracking().SingleOrDefaultAsync(context.CancellationToken);
            if (refLink.PareLink != null)
            {
                refLink.LinkedOwner = await Queries.LinkedOwner(refLink, _dataContext).AsNoTracking().SingleOrDefaultAsync(context.CancellationToken);

                // Each existing pair link gets the cached link class whose Nlink is 22310, or null
                // if there is none; its linked document is cleared and its transparency is copied.
                refLink.PareLink.LinkCl = links.FirstOrDefault(p => p.Nlink == 22310);
                refLink.PareLink.IsnLinkedDoc = null;
                refLink.SetTransparentPare = refLink.PareLink.Transparent;
            }
            else
            {
                // A link without a pair gets a new empty pair link and a new empty owner.
                refLink.PareLink = _dataContext.CreateRefLink();
                refLink.LinkedOwner = _dataContext.CreateRefLinkOwner();
            }

            // Clearing IsnRefDoc unbinds each copied link from the current row before the links
            // are assigned to the restored one.
            refLink.IsnRefDoc = null;
        }

        prjRc.RefLinks = refLinks;
        
        // The ! is sound here because IsnPrj matched the non-null isnPrj in the query.
        await RecompileExecsAsync(prjRc, prjRc.IsnPrj!.Value, context.CancellationToken);

        return prjRc;
    }
}

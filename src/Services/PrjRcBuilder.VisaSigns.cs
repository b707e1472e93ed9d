/*
 * Copies approval visas into a new document version in two passes, both stored through the same
 * helper bound to the new version. The first pass takes completed Pass visas from earlier versions
 * of the batch, or from a caller-given id list, and rebuilds each one field by field, including
 * its referenced files. The second pass copies visas of the original version itself, all of them
 * or only the listed ids. In both passes, secondary visas (those with a DuePersonParent) are
 * skipped unless copySecondaryVisa is set.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Методы построения документов и получения данных для построения документов
    /// </summary>
    public partial class PrjRcBuilder
    {
        #region Построение документов
        /// <summary>
        /// Скопировать визы предыдущих версий и текущей версии документа в новую версию документа
        /// </summary>
        /// <param name="originalPrjRc">Оригинал документа</param>
        /// <param name="prjRc">Новая версия документа</param>
        /// <param name="copyAllOldVisa">Копировать все визы предыдущих версий документа</param>
        /// <param name="isnPrjVisaSignsOld">Идентификаторы виз предыдущих версий для копирования</param>
        /// <param name="copyAllVisa">Копировать все визы текущей версии документа</param>
        /// <param name="isnPrjVisaSigns">Идентификаторы виз текущей версии для копирования</param>
        /// <param name="copySecondaryVisa">Копировать вторичные визы</param>
        /// <param name="withoutTempRc">Признак копирования файлов виз без временной карточки</param>
        /// <param name="context">Текущий контекст БД</param>
        public async Task CopyPrjVisaSignsAsync(IPrjRc originalPrjRc, IPrjRc prjRc,
            bool copyAllOldVisa, IEnumerable<long> isnPrjVisaSignsOld,
            bool copyAllVisa, IEnumerable<long> isnPrjVisaSigns,
            bool copySecondaryVisa, bool? withoutTempRc,
            MiddlewareContextBase context)
        {
            // The helper is bound to the new version prjRc, so every appended visa and copied file
            // goes there.
            var prjRcHelper = _dataContextHelperService.PrjRcHelper(prjRc);
            List<IPrjVisaSign> prjVisaSignsOld;
            // The copy-all flag wins over the id list; with neither, the old-visa pass does
            // nothing.
            if (copyAllOldVisa)
            {
                //копируем все записи о визах
                prjVisaSignsOld = await _dataContext.PrjVisaSigns
                    .Where(p => p.Kind == VisaSignKind.Pass && p.RepDate != null
                        && _dataContext.PrjRcs.Any(x => x.IsnPrjBatch == originalPrjRc.IsnPrjBatch
                            && x.PrjVersion < originalPrjRc.PrjVersion
                            && x.IsnPrj == p.IsnPrj))
                    .GroupBy(x => x.DuePerson)
                    .Select(x => x.OrderByDescending(v => v.RepDate).First())
                    .AsNoTracking().ToListAsync(context.CancellationToken);
            }
            else if (isnPrjVisaSignsOld != null && isnPrjVisaSignsOld.NullableAny())
            {
                // The ids are sent to the database as a table-valued query so the join runs on the
                // server; Item1 carries each id.
                var isnPrjVisaSignsQuery = isnPrjVisaSignsOld.AsQueryable(_dataContext);
                prjVisaSignsOld = await _dataContext.PrjVisaSigns
                    .Include(p => p.VisaTypeCl)
                    .Join(isnPrjVisaSignsQuery, w => w.IsnPrjVisaSign, s => s.Item1, (w, s) => w)
                    .Where(p => (p.Kind == VisaSignKind.Pass) && (p.RepDate != null))
                    .AsNoTracking()
                    .OrderBy(x => x.RepDate)
                    .ToListAsync(context.CancellationToken);
            }
            else
            {
                // A list is still needed because the loop below runs over it unconditionally.
                prjVisaSignsOld = Enumerable.Empty<IPrjVisaSign>().ToList();
            }

            foreach (var visaSignOld in prjVisaSignsOld)
            {
                if (!string.IsNullOrEmpty(visaSignOld.DuePersonParent) && !copySecondaryVisa) continue;

                // Computed before the visa is appended; a count above zero later decides whether
                // PrjVersionFrom is filled.
                var hasNtfyPrjFiles = await _dataContextHelperService.CheckNtfyPrjFilesAsync(
                    visaSignOld.IsnPrj!.Value, _user.UserCl.IsnLclassif!.Value, context.CancellationToken) > 0;

                // The new visa is created without a sign, keeping the old DuePerson, Kind and
                // Weight; the callback runs while it is being built.
                var visaSignNew = await prjRcHelper.AppendPrjVisaSignAsync(
                    visaSignOld.DuePerson, sign: null, visaSignOld.Kind, visaSignOld.Weight,
                    visaSign =>
                    {
                        // для регистрационной карточки ЭД получим наибольший Sys_Note 
                        if (originalPrjRc.IsnPrj == visaSignOld.IsnPrj)
                        {
                            var maxPrjRcSysNote = _prjRcRepository.GetMaxPrjRcSysNote(visaSignOld.IsnPrj.Value);
                            // A null maximum becomes 0, so SysNote is never left null here.
                            visaSign.SysNote = maxPrjRcSysNote != null ? maxPrjRcSysNote : 0L;
                        }
                    }, context.CancellationToken);
                if (visaSignNew.Kind == VisaSignKind.Pass)
                {
                    visaSignNew.WeightSnd = visaSignOld.WeightSnd;
                    visaSignNew.Term = visaSignOld.Term;
                    visaSignNew.TermFlag = visaSignOld.TermFlag;
                    visaSignNew.ReceiveDate = visaSignOld.ReceiveDate;
                    visaSignNew.TermDate = visaSignOld.TermDate;
                    visaSignNew.WaitFlag = visaSignOld.WaitFlag;
                    visaSignNew.Note = visaSignOld.Note;
                    visaSignNew.RepDate = visaSignOld.RepDate;
                    visaSignNew.RepText = visaSignOld.RepText;
                    visaSignNew.DuePersonParent = visaSignOld.DuePersonParent;
                    visaSignNew.AllowFileChange = visaSignOld.AllowFileChange;
                    visaSignNew.ReserveFolderFlag = visaSignOld.ReserveFolderFlag;
                    // The document the old visa belongs to, used for its version number.
                    var visaRc = await _dataContextHelperService.GetEntityByPrimaryKeyAsync<IPrjRc>(
                        visaSignOld.IsnPrj, context.CancellationToken);
                    // Keeps the old SysNote when it has one; otherwise it takes that document's
                    // PrjVersion, so an old visa with no SysNote on version 3 gets SysNote 3.
                    visaSignNew.SysNote = visaSignOld.SysNote ?? visaRc.PrjVersion;
                    //если документ был на согласовании, при создании новой версии документа на согласование,
                    //у переходящих на согласование визирующих необходимо заполнить предыдущую версию документа
                    //визирующим на согласовании в которой они присутствовали. Необходимо для возможности
                    //внести комментарий в ранее созданный документ.
                    if (hasNtfyPrjFiles)
                        visaSignNew.PrjVersionFrom = visaSignOld.IsnPrj!.Value;
                    // A null withoutTempRc is treated as false.
                    await prjRcHelper.CopyRefFilesFromPrjVisaSignAsync(visaSignOld, visaSignNew, context, withoutTempRc.GetValueOrDefault());
                }
            }

            List<IPrjVisaSign> prjVisaSigns;
            // Unlike the old-visa pass, this pass copies visas of every kind and does not require
            // a RepDate.
            if (copyAllVisa)
            {
                prjVisaSigns = await _dataContext.PrjVisaSigns
                    .Where(x => x.IsnPrj == originalPrjRc.IsnPrj)
                    .AsNoTracking().ToListAsync(context.CancellationToken);
            }
            else if (isnPrjVisaSigns.NullableAny())
            {
                // The id filter is still limited to visas of the original document, so ids from
                // other documents are ignored.
                var isnPrjVisaSignsQuery = isnPrjVisaSigns.AsQueryable(_dataContext);
                prjVisaSigns = await _dataContext.PrjVisaSigns
                    .Join(isnPrjVisaSignsQuery, w => w.IsnPrjVisaSign, s => s.Item1, (w, s) => w)
                    .Where(x => x.IsnPrj == originalPrjRc.IsnPrj)
                    .AsNoTracking().ToListAsync(context.CancellationToken);
            }
            else
            {
                prjVisaSigns = Enumerable.Empty<IPrjVisaSign>().ToList();
            }

            await _dataContextHelperService.CheckNtfyPrjFilesAsync(
                originalPrjRc.IsnPrj!.Value, _user.UserCl.IsnLclassif!.Value, context.CancellationToken);

            foreach (var visaSign in prjVisaSigns)
            {
                if (!string.IsNullOrEmpty(visaSign.DuePersonParent) && !copySecondaryVisa)
                    continue;
                // This overload takes the whole existing visa rather than individual fields,
                // unlike the detailed rebuild done for old visas.
                await prjRcHelper.AppendPrjVisaSignAsync(visaSign, context.CancellationToken);
            }
        }
        #endregion
    }
}

using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// The end of a save of a numbering row set by the administrator (Numcreation for the cards,
    /// PrjNumcreation for the projects): the free numbers of a numbering docgroup, a year and an
    /// organization numbering base (-1 none), which the next card or project takes first.
    /// </summary>
    public partial class DataContextHelperService
    {
        /// <summary>
        /// After a card numbering row is saved: oper 0 (added or changed) checks that no card of
        /// the numbering docgroup (or those below it) holds the number in that year, since a free
        /// number is handed out again; oper 1 (deleted) leaves the numbering as it is. Taken under
        /// the lock of that numbering, as the card's number is.
        /// </summary>
        public async Task ChangeNumcreationAsync(long oper, long? isnNumBase, long? isnDocgroup, long? yearNumber, long? currentNumber,
            CancellationToken cancellationToken = default)
        {
            if (oper != 0 || isnDocgroup == null || yearNumber == null || currentNumber == null)
                return;
            await DbLock.GetAsync(DataContext.Database, $"Briraria.Delo.DocNum.{isnDocgroup}.{yearNumber}.{isnNumBase ?? -1}", cancellationToken);
            var due = await NumberingDueAsync(isnDocgroup, cancellationToken);
            if (await DataContext.DocRcs.AnyAsync(p => p.DueDocgroup.StartsWith(due) && p.DocYear == yearNumber && p.OrderNum == currentNumber, cancellationToken))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NUMCREATION_NUMBER_USED", currentNumber, yearNumber);
        }

        /// <summary>
        /// After a project numbering row is saved: as ChangeNumcreationAsync, against the projects
        /// of the numbering docgroup whose date falls in that year.
        /// </summary>
        public async Task ChangePrjNumcreationAsync(long oper, long? isnNumBase, long? isnDocgroup, long? yearNumber, long? currentNumber,
            CancellationToken cancellationToken = default)
        {
            if (oper != 0 || isnDocgroup == null || yearNumber == null || currentNumber == null)
                return;
            await DbLock.GetAsync(DataContext.Database, $"Briraria.Delo.PrjNum.{isnDocgroup}.{yearNumber}.{isnNumBase ?? -1}", cancellationToken);
            var due = await NumberingDueAsync(isnDocgroup, cancellationToken);
            var from = new DateTime((int)yearNumber.Value, 1, 1);
            var to = from.AddYears(1);
            if (await DataContext.PrjRcs.AnyAsync(p => p.DueDocgroup.StartsWith(due) && p.PrjDate >= from && p.PrjDate < to && p.OrderNum == currentNumber, cancellationToken))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NUMCREATION_NUMBER_USED", currentNumber, yearNumber);
        }

        /// <summary>
        /// The code of the numbering docgroup (its node number).
        /// </summary>
        private async Task<string> NumberingDueAsync(long? isnDocgroup, CancellationToken cancellationToken)
            => (await GetEntityByKeyAsync<IDocgroupCl>(nameof(IDocgroupCl.IsnNode), isnDocgroup, cancellationToken))?.Due ?? string.Empty;
    }
}

/*
 * Looks up or creates the single extra-attribute row of the builder's project: the loaded
 * navigation first, then the stored row by project key, and only when both are missing a new row
 * filled by the docgroup's base logic.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class PrjRcHelperService
    {
        /// <summary>
        /// The project's extra attribute values: created with their defaults (the base logic of
        /// the docgroup's attributes) when the project has none yet.
        /// </summary>
        public async Task<IArPrjValue> EnsureArPrjValueCreatedWithBaseLogicAsync(CancellationToken cancellationToken = default)
        {
            var isnPrj = _prjRc.IsnPrj;
            // A row already attached to the project, even one not yet saved, wins over the
            // database, so one project never gets two rows.
            var arPrjValue = _prjRc.ArPrjValue
                ?? await _dataContext.ArPrjValues.FirstOrDefaultAsync(p => p.IsnPrj == isnPrj, cancellationToken);
            if (arPrjValue != null)
            {
                return arPrjValue;
            }

            var docgroup = await _docgroupCachingService.GetDocgroupAsync(_prjRc.DueDocgroup, cancellationToken);
            arPrjValue = _dataContext.CreateArPrjValue();
            arPrjValue.IsnPrj = isnPrj;
            var helper = await _dataContextHelper.ArValueHelperAsync(arPrjValue, docgroup, cancellationToken);
            helper.ApplyBaseLogic();
            // Marked added only after the defaults are applied; nothing is saved here.
            _dataContext.SetAddedState(arPrjValue);
            return arPrjValue;
        }
    }
}

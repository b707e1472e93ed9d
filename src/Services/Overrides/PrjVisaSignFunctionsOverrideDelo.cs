/*
 * Document-management rule for visa/signature records that forbids filling the ProtComment field
 * through this path.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Metadata;
using Briraria.Platform.Storage;
using System;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Поведение PrjVisaSignFunctions в делопроизводстве
    /// </summary>
    public class PrjVisaSignFunctionsOverrideDelo : IPrjVisaSignFunctionsOverride
    {
        private readonly IDataContext _dataContext;

        public PrjVisaSignFunctionsOverrideDelo(
            IDataContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <inheritdoc />
        public virtual void CheckProtComment(IPrjVisaSign prjVisaSign)
        {
            // The change-tracker entry is read first so that its state and changed fields can be
            // inspected.
            var entry = _dataContext.Entry(prjVisaSign);
            if (prjVisaSign.ProtComment != null)
            {
                // A new record with any ProtComment, or an existing one whose ProtComment changed,
                // is rejected; a modified record whose stored comment is untouched passes, as does
                // any record with a null comment.
                if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Added ||
                    (entry.State == Microsoft.EntityFrameworkCore.EntityState.Modified && entry.AnyFieldsChanged(nameof(IPrjVisaSign.ProtComment))))
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Model.Localization.SystemErrors.COLUMN_FILLED_INVALID,
                            Model.Properties.Resources.PrjVisaSign_ProtComment_name,
                            Model.Properties.Resources.PrjVisaSign_name));
                }
            }
        }
    }
}

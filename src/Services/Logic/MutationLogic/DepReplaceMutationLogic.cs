/*
 * Validates a department's replacement record and checks rights on it. The rights check requires
 * the departments technical right for the record's own department and, when one is given, for the
 * replacing department. Post-logic has two branches. If the start date, end date and reason are
 * all empty, the record counts as cleared, and the replacing code must be empty too. Otherwise all
 * three values are required and the dates must be in order. When an update clears a replacement
 * that had already started, the finished period is written at the front of History and cut to the
 * column's database length.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
	public class DepReplaceMutationLogic : BaseMutationLogic
	{
		public DepReplaceMutationLogic(IServiceProvider provider, IMiddlewareContext context)
			: base(provider, context)
		{
		}

		protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			IDepReplace depReplace = (IDepReplace)entityEntry.Entity;
			ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Departments);
			// A new record is checked against its current Due. An existing record is checked
			// against the stored original Due, so rights follow the department the record belonged
			// to before this change.
			string originDue = ((entityEntry.State == EntityState.Added) ? depReplace.Due! : ((string)entityEntry.OriginalValues["Due"]));
			if (!(await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Departments, originDue, cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<Briraria.Platform.Storage.Exceptions.BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", (TechRightNames.Departments));
			}
			// An empty DueReplace skips this second check, so clearing a replacement needs no
			// right for any replacing department.
			if (!string.IsNullOrEmpty(depReplace.DueReplace) && !(await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Departments, depReplace.DueReplace, cancellationToken)))
			{
				throw ErrorHelper.CommonBusinessError<Briraria.Platform.Storage.Exceptions.BusinessLogicException>("CLASSIF_NO_RIGHT_FOR_DEP_REPLACE", TechRightNames.Departments);
			}
		}

		protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			IDepReplace newReplace = (IDepReplace)entityEntry.Entity;
			ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(newReplace, newReplace.Due, "Due");
			// Due and History are checked before History is rewritten below, so the generated
			// history text is not subject to this check.
			ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, "Due", false);
			ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, "History", false);
			// Clearing branch: start date, end date and reason are all empty. DueReplace must then
			// be empty as well, so a replacing department cannot stay without its period and
			// reason.
			if (!(newReplace.StartDate.HasValue || newReplace.EndDate.HasValue || !string.IsNullOrEmpty(newReplace.Reason)))
			{
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueIsEmpty(newReplace, newReplace.StartDate, "StartDate");
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueIsEmpty(newReplace, newReplace.EndDate, "EndDate");
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueIsEmpty(newReplace, newReplace.Reason, "Reason");
				ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueIsEmpty(newReplace, newReplace.DueReplace, "DueReplace");
				if (entityEntry.State == EntityState.Modified)
				{
					IDepReplace oldReplace = (IDepReplace)entityEntry.OriginalValues.ToObject();
					// History is written only when the old record named a replacing department and
					// its start date is strictly before today. A replacement that starts today or
					// later leaves no history when cleared.
					if (!string.IsNullOrEmpty(oldReplace.DueReplace) && oldReplace.StartDate.HasValue && DateTime.Today > oldReplace.StartDate.Value)
					{
						IDepartment newETalon = await DataContextHelper.GetEntityFromReferenceAsync(oldReplace, (IDepReplace x) => x.DepartmentReplace, cancellationToken);
						// The History column length is read from the database model so the built
						// text can be cut to fit it.
						int columnLengthHistory = Convert.ToInt32(value: (await DataContextHelper.GetDbModelAsync(cancellationToken)).GetColumnLengthByTypeAndColumnName(typeof(IDepReplace), "History"));
						StringBuilder historyBuilder = new StringBuilder(columnLengthHistory + 1);
						if (!string.IsNullOrEmpty(newETalon.Surname))
						{
							historyBuilder.Append(newETalon.Surname);
						}
						historyBuilder.Append(" с ").Append(oldReplace.StartDate.Value.ToString("dd/MM/yyyy")).Append(" по ")
							.Append(((DateTime.Today > oldReplace.EndDate) ? oldReplace.EndDate : DateTime.Today)!.Value.ToString("dd/MM/yyyy"));
						if (!string.IsNullOrEmpty(oldReplace.Reason))
						{
							historyBuilder.Append('(').Append(oldReplace.Reason).Append(')');
						}
						if (!string.IsNullOrEmpty(oldReplace.History))
						{
							// The new entry comes first, and the old history keeps only the room
							// that is left: the column length, minus one for the separating space,
							// minus what is already built. For example, a 100-character column
							// with 40 characters built keeps at most 59 characters of old history.
							int historyLength = Math.Min(oldReplace.History.Length, columnLengthHistory - 1 - historyBuilder.Length);
							historyBuilder.Append(' ').Append(oldReplace.History, 0, historyLength);
						}
						// This final cut covers the case where there is no old history and the new
						// entry alone is longer than the column.
						newReplace.History = ((historyBuilder.Length > columnLengthHistory) ? historyBuilder.ToString(0, columnLengthHistory) : historyBuilder.ToString());
					}
				}
				return;
			}
			// Setting branch: once any of start date, end date or reason is given, all three
			// become required.
			ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(newReplace, newReplace.StartDate, "StartDate");
			ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(newReplace, newReplace.EndDate, "EndDate");
			ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(newReplace, newReplace.Reason, "Reason");
			// Equal start and end dates are allowed. Only a start after the end is rejected.
			if (newReplace.StartDate > newReplace.EndDate)
			{
				throw new InvalidOperationException(SystemErrors.DEP_REPLACE_START_DATE_GREATER_END_DATE);
			}
			// A given replacing department must resolve to an existing department record.
			if (!string.IsNullOrEmpty(newReplace.DueReplace) && (await DataContextHelper.GetEntityFromReferenceAsync(newReplace, (IDepReplace x) => x.DepartmentReplace, cancellationToken)) == null)
			{
				throw new InvalidOperationException(SystemErrors.DEP_REPLACE_REPLACE_NOT_FOUND);
			}
		}
	}
}

/*
 * Limits who may save CustomStorage entries, based on the prefix of their ValueId. Three prefixes
 * need the Admin right. The organization-settings prefix also accepts a combination of
 * organization rights. Any other key passes, and a refusal throws the localized TASK_0 business
 * error.
 */
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Threading;
using System.Threading.Tasks;
using static Briraria.Delo.Platform.Storage.Extensions.UserExtensions;
using static Briraria.Delo.Platform.Storage.Helpers.ErrorHelper;
using static Briraria.Delo.Platform.Storage.Helpers.Rights.AbsoluteRightDelo;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
	/// <summary>
	/// Становится доступной при наличии пометки [LogicClass(nameof(CustomStorageMutationLogic))] в сущностях CustomStorage
	/// </summary>
	public class CustomStorageMutationLogic : BaseMutationLogic
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="provider"></param>
		/// <param name="context"></param>
		public CustomStorageMutationLogic(IServiceProvider provider, IMiddlewareContext context)
			: base(provider, context)
		{
		}

		/// <summary>
		/// Проверка прав
		/// </summary>
		/// <param name="entityEntry"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		protected override Task CheckRightsAsync(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entityEntry, CancellationToken cancellationToken = default)
		{
			var customStorage = (Model.ICustomStorage)entityEntry.Entity;

			// Matching uses StartsWith, so a key such as "EnabledGroups.X" also falls under the
			// Admin-only rule.
			if (customStorage.ValueId.StartsWith("EnabledGroups") ||
				customStorage.ValueId.StartsWith("DaemonJsonConfig") ||
				customStorage.ValueId.StartsWith("CurrentAppHost"))
			{
				if (!User.HasDeloRight(Admin))
					throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
			}
			else if (customStorage.ValueId.StartsWith("Briraria.Delo.OrganizFromPortal.Settings"))
			{
				// Admin passes alone; otherwise the user needs AddOrganization and an
				// EditOrganization flag equal to '1', so AddOrganization with any other flag is
				// refused.
				if (!User.HasDeloRight(Admin) &&
					(!User.HasDeloRight(AddOrganization) || User.GetDeloRightFlag(EditOrganization) != '1'))
				{
					throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
				}
			}

			// Keys matching none of the prefixes reach here without any rights check.
			return Task.CompletedTask;
		}
	}
}

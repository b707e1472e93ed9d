using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.Extensions.Logging;
using ErrorHelper = Briraria.Delo.Platform.Storage.Helpers.ErrorHelper;

namespace Briraria.Delo.Platform.Storage.Services
{
	/// <summary>
	/// Сервис для работы с правами пользователя.
	/// </summary>
	public class UserRightsHelperService
	{
		private readonly DataContextHelperService _dataContextHelper;
		private readonly SysParmsCachingService _sysParmsCachingService;

		#region Поля и свойства

		/// <summary>
		/// Read through the helper on every access rather than stored, so each check sees whatever
		/// user the helper currently holds.
		/// </summary>
		private User User => _dataContextHelper.User;
		
		#endregion

		#region Конструкторы

		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		/// <param name="dataContextHelper">Сервис работы с контекстом данных.</param>
		/// <param name="sysParmsCachingService">Сервис параметров системы.</param>
		public UserRightsHelperService(DataContextHelperService dataContextHelper, SysParmsCachingService sysParmsCachingService)
		{
			_dataContextHelper = dataContextHelper;
			_sysParmsCachingService = sysParmsCachingService;
		}

		#endregion

		#region Технологические права для прототипов "Технологические права":
		/// <summary>
		/// Проверяет совместимость уровней пользователя "Семейство электронно-цифровой подписи"(ПД_Семейство).
		/// </summary>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Истина, если совместимы, ложь — иначе</returns>
		public Task<bool> HasAddEdsAsync(CancellationToken cancellationToken = default)
		{
			// Always returns true, whatever the user or token; HasVerifyEdsAsync does the same.
			return Task.FromResult(true);
		}

		/// <summary>
		/// Проверяет совместимость уровней пользователя "Идентификатор средства ЭЦП"(ПД_СредствоЭЦП).
		/// </summary>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Истина, если совместимы, ложь — иначе</returns>
		public Task<bool> HasVerifyEdsAsync(CancellationToken cancellationToken = default)
		{
			return Task.FromResult(true);
		}

		/// <summary>
		/// Флаг «Технологические права»: информационная система работает «В режиме S-Business»?
		/// </summary>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Истина, если да</returns>
		public async Task<bool> TechAdminTypeAsync(CancellationToken cancellationToken = default)
		{
			// The system parameters come from the caching service, so a change is only seen after
			// that cache has been refreshed.
			var sysParms = await _sysParmsCachingService.GetOrAddAsync(cancellationToken);
			// Only the value 1 counts as the mode being on; any other value gives false.
			return sysParms.TechAdminType() == 1;
		}

		/// <summary>
		/// Проверяет, что пользователь может назначать опции пользователям и сам является администратором системы защиты.
		/// </summary>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Истина, если пользователь администратор системы защиты</returns>
		public async Task<bool> HasSecurityAdminAsync(CancellationToken cancellationToken = default)
		{
			// When TechAdminType is on, the security-admin answer depends only on IsSecurAdm being
			// positive, and the Users technical right is not consulted.
			if (await TechAdminTypeAsync(cancellationToken))
			{
				return User.UserCl.IsSecurAdm > 0;
			}
			// Otherwise the user needs the Users right with no department-scoped entries. Having
			// entries under that function number means the right is restricted to departments,
			// which does not count as security admin.
			return User.HasTechRight(TechRightDelo.Users)
				&& !User.UserTechByFuncNum.ContainsKey((long)TechRightDelo.Users);
		}

		/// <summary>
		/// Проверяет наличие технологического права "функция" и доступ к подразделению.
		/// </summary>
		/// <param name="right">Право.</param>
		/// <param name="due">Должность подразделения.</param>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Истина, если пользователь имеет право с учетом подразделения.</returns>
		[Obsolete("Используйте TechRightBase")]
		public Task<bool> HasTechRightForAsync(TechRight right, string due, CancellationToken cancellationToken = default)
		{
			// The enum value is cast to int and resolved through TechRightBase.GetInstance, so
			// both overloads give the same answer for the same right.
			return HasTechRightForAsync(TechRightBase.GetInstance((int)right), due, cancellationToken);
		}
		/// <summary>
		/// Проверяет наличие технологического права "функция" и доступ к подразделению.
		/// </summary>
		/// <param name="right">Право.</param>
		/// <param name="due">Должность подразделения.</param>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Истина, если пользователь имеет право с учетом подразделения.</returns>
		public async Task<bool> HasTechRightForAsync(TechRightBase right, string due, CancellationToken cancellationToken = default)
		{
			// Without the flag no department check runs, whichever branch below would apply.
			if (!User.HasTechRight(right))
			{
				return false;
			}

			// проверка наличия технологического права "Управление учетными записями пользователей" с учетом подразделений
			// (объекты доступа "Все" в параметре "ПаПод")
			if (right == TechRightDelo.Users)
			{
				// No entries for the function means access to all departments, so the due argument
				// is not needed.
				if (!User.UserTechByFuncNum.ContainsKey((long)right))
				{
					// Подразделения ПаПод не указаны, т.е. объекты доступа "Все"
					return true;
				}

				// Если due не передано, то недостаточно информации для определения доступа к группам доступа
				if (string.IsNullOrEmpty(due))
				{
					return false;
				}

				IReadOnlyList<IUserTech> userTech = User.UserTechByFuncNum[(long)right];
				IDepartment entityDep = null;
				// The due is resolved to a department. A record with IsNode equal to 1 is replaced
				// by its higher node when that node exists, so a grant on the parent department
				// covers it.
				var dep = await _dataContextHelper.GetDepartmentAsync(due, cancellationToken);
				if (dep != null)
				{
					entityDep = dep.Dep;

					var highNode = await _dataContextHelper.GetDepartmentAsync(dep.Dep.IsnHighNode, cancellationToken);
					if (dep.Dep.IsNode == 1 && highNode != null)
					{
						entityDep = highNode.Dep;
					}
				}

				// An unresolvable due raises a business error rather than returning false.
				if (entityDep == null)
				{
					throw ErrorHelper.CommonBusinessError<BusinessLogicException>("INVALID_DUE");
				}

				var depDue = entityDep.DepartmentDue;
				// Equality, not prefix: for entries "0.6" and "0.6.2", department "0.6.1" gets
				// false. The Allowed flag of the matching entry is not examined.
				return userTech?.FirstOrDefault(ut => ut.Due == depDue) != null;
			}

			if (right == TechRightDelo.Rubrics
				|| right == TechRightDelo.Docgroups
				|| right == TechRightDelo.Departments
				|| right == TechRightDelo.DeloNomenkl
				|| right == TechRightDelo.Cabinets
				|| right == TechRightDelo.ProcPeredachiDocs)
			{
				// For these six rights an empty due throws, whereas the Users branch returns
				// false.
				if (string.IsNullOrEmpty(due))
				{
					throw new InvalidOperationException(SystemErrors.NULL_DUE);
				}

				if (!User.UserTechByFuncNum.TryGetValue((long)right, out IReadOnlyList<IUserTech> userTechs))
				{
					return false;
				}

				// Среди глобальных Объектов доступа (равных Должности "0") должен быть Объект доступа к указанной функции
				// Например, для Должности "0.6.1.1" будут:
				// да - "0.6.1.1"
				// да - "0.6.1"
				// да - "0.6"
				// да - "0"
				userTechs = userTechs.Where(ut => due.StartsWith(ut.Due)).ToList();
				long allowed = userTechs.Select(ut => ut.Allowed).DefaultIfEmpty().Last();
				return allowed == 1;
			}

			// Every other technical right needs only the flag checked at the top.
			return true;
		}
		#endregion

		#region Зависимые права для прототипов
		/// <summary>
		/// Проверяет доступ к определенному праву и релевантности доступа к группам доступа классификатора "Группы доступа: пользователи" у пользователя,
		/// на которого направлен запрос.
		/// </summary>
		/// <param name="right">Право системы.</param>
		/// <param name="dueDep">Должность, дающая доступ к группе доступа, у пользователей которой будут запрашиваться проверяемые права.</param>
		/// <returns>Истина, если пользователь прошел проверку.</returns>
		[Obsolete("Используйте метод с AbsoluteRightBase")]
		public Task<bool> HasDeloRightForAsync(AbsoluteRight right, string dueDep, CancellationToken ct = default)
		{
			return HasDeloRightForAsync(AbsoluteRightBase.GetInstance((int)right), dueDep, ct);
		}
		/// <summary>
		/// Проверяет доступ к определенному праву и релевантности доступа к группам доступа классификатора "Группы доступа: пользователи" у пользователя,
		/// на которого направлен запрос.
		/// </summary>
		/// <param name="right">Право системы.</param>
		/// <param name="dueDep">Должность, дающая доступ к группе доступа, у пользователей которой будут запрашиваться проверяемые права.</param>
		/// <returns>Истина, если пользователь прошел проверку.</returns>
		public async Task<bool> HasDeloRightForAsync(AbsoluteRightBase right, string dueDep, CancellationToken ct = default)
		{
			// Every path below assumes the flag is present; dueDep must not be null, since
			// StartsWith is called on it.
			if (!User.HasDeloRight(right))
			{
				return false;
			}
			UserDepsHelper udh = null;
			// The department helper is fetched only for the two cases that use it; if there is
			// none, the answer is false.
			if (right == AbsoluteRightDelo.SendRegistry ||
				dueDep.StartsWith("0."))
			{
				if (!User.TryGetUserDepsHelper(right, out udh))
				{
					return false;
				}
			}
			if (right == AbsoluteRightDelo.SendRegistry)
			{
				// The nearest entry at or above dueDep decides; no entry, or Allowed other than 1,
				// gives false.
				var sendRight = udh.GetUserDepNearestParentDue(dueDep);
				return sendRight?.Allowed == 1;
			}
			if (dueDep.StartsWith("0."))
			{
				// Dues under "0." are decided wholly by the department helper; the organization
				// check below is skipped.
				return udh.HasDueRight(dueDep);
			}

			// Outside "0." dues, these four rights are always refused, and no organization lookup
			// is made.
			if (right == AbsoluteRightDelo.ExecProject
				|| right == AbsoluteRightDelo.ViewProject
				|| right == AbsoluteRightDelo.ViewConfidentionalRc
				|| right == AbsoluteRightDelo.ViewConfidentionalFile)
			{
				return false;
			}
			// для проверки группы доступа
			var dep = await _dataContextHelper.GetDepartmentAsync(dueDep, ct);
			// A missing department, or one without an organization due, gives false.
			if (dep == null || string.IsNullOrEmpty(dep.DueOrganiz))
			{
				return false;
			}

			// права организаций
			if (!User.UserOrganizsByFuncNum.TryGetValue((long)right, out IReadOnlyList<IUserOrganiz> userOrganiz))
			{
				return false;
			}

			// Any organization entry whose due is a prefix of the department's organization due is
			// enough; Allowed is not checked here.
			var organiz = userOrganiz.Where(uo => dep.DueOrganiz.StartsWith(uo.Due)).FirstOrDefault();

			return organiz != null;
		}

		/// <summary>
		/// Проверяет наличие прав у текущего пользователя работать с записью пользователя.
		/// </summary>
		/// <param name="userId">Идентификатор записи.</param>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Признак наличия прав.</returns>
		public async Task<bool> HasUsersRightForUserAsync(long userId, CancellationToken cancellationToken = default)
		{
			// Access to user records starts from the Users technical right.
			if (!User.HasTechRight(TechRightDelo.Users))
			{
				return false;
			}

			bool hasUsersRight = false;
			if (User.UserTechByFuncNum.ContainsKey((long)TechRightDelo.Users))
			{
				// True only when the right has at least one entry that is allowed and has
				// ClassifId 104. Entries of any other kind leave access unrestricted.
				hasUsersRight = User.UserTechByFuncNum[(long)TechRightDelo.Users].Where(ut => ut.Allowed == 1 && ut.ClassifId == 104).Any();
			}

			// When no such entry exists, the target user's department is not examined and the
			// method returns true.
			if (hasUsersRight)
			{
				bool isUserTech = false;
				// The target user's TechDueDep selects the department whose due must match one of
				// the current user's entries.
				var userForTechAccess = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IUserCl>(userId, cancellationToken);
				var dep = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IDepartment>(userForTechAccess.TechDueDep, cancellationToken);
				if (dep != null)
				{
					// The entry is found by the department due in the "Due" field, and it counts
					// only if it is allowed and has ClassifId 104, like the entries counted above.
					IUserTech userTech = User.UserTechByFuncNum[(long)TechRightDelo.Users].BinarySearch(dep.DepartmentDue, "Due");
					isUserTech = userTech != null && userTech.Allowed == 1 && userTech.ClassifId == 104;
				}

				if (!isUserTech)
				{
					return false;
				}
			}

			// Reached either with unrestricted access or after the department match succeeded.
			return true;
		}
		#endregion
	}
}

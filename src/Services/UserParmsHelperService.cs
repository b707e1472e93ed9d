/*
 * Loads one user's parameter rows, matched by IsnUserOwner, into the inherited name-keyed
 * dictionary, and routes the typed setters to base-class overloads that take this instance's data
 * context. LoadAsync records the user id and then replaces the dictionary in place.
 * CreateNewUserParmsAsync builds a separate UserParms for any user through the caller's context.
 * Unlike the system-parameter service, keys here use the default case-sensitive string comparison,
 * so "Foo" and "foo" are different entries. The id and the dictionary are only consistent after
 * LoadAsync has completed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;

namespace Briraria.Delo.Platform.Storage.Services
{
	/// <summary>
	/// Сервис доступа к параметрам пользователя в БД.
	/// Должен быть зарегистрирован как сервис областного жизненного цикла.
	/// </summary>
	/// <remarks>
	/// Ответственность за сброс кеша параметров лежит на вызывающем коде.
	/// Для этого необходимо использовать метод <see cref="CreateNewUserParmsAsync"/>,
	/// сохранить данные через <see cref="UserParms.SaveChangesAsync"/>
	/// и перепривязать зависимость <see cref="IUserParmsAccessor"/> к быревымой переменной в текущем скоупе.
	/// 
	/// A service for accessing user parameters in the database.
	/// Must be registered as a scoped lifecycle service.
	/// </summary>
	/// <remarks>
	/// Cache flushing responsibility lies with the calling code.
	/// To do this, use the <see cref="CreateNewUserParmsAsync"/> method,
	/// save the data through <see cref="UserParms.SaveChangesAsync"/>
	/// and rebind the <see cref="IUserParmsAccessor"/> dependency to an additional variable in the current scope.
	/// </remarks>
	public class UserParmsHelperService : UserParms
	{
		#region Поля и свойства

		/// <summary>
		/// Scoped context, used by LoadAsync for reading and passed to every setter, so one
		/// instance reads and writes through one context.
		/// </summary>
		private readonly IDataContext _dataContext;

		#endregion

		#region Конструкторы и инициализация

		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		/// <param name="dataContext">Контекст данных.</param>
		public UserParmsHelperService(IDataContext dataContext)
		{
			_dataContext = dataContext;
		}

		/// <summary>
		/// Reads rows without tracking and keys them by ParmName with ordinal, case-sensitive
		/// comparison. Duplicate names for the same user make ToDictionary throw ArgumentException.
		/// A user with no rows gives an empty dictionary, not null.
		/// </summary>
		private static async Task<IReadOnlyDictionary<string, IUserParms>> GetUserParmsAsync(IDataContext dataContext, long userId, CancellationToken cancellationToken = default)
		{
			return (await dataContext.UserParms.Where(p => p.IsnUserOwner == userId).AsNoTracking().ToListAsync(cancellationToken))
				.ToDictionary(p => p.ParmName, p => p);
		}

		/// <summary>
		/// Загружает параметры пользователя.
		/// </summary>
		/// <param name="userId">Идентификатор пользователя.</param>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Задача.</returns>
		public async Task LoadAsync(long userId, CancellationToken cancellationToken = default)
		{
			// UserId is set before the await, so if the query fails or is cancelled the instance
			// is left with the new id and the previous user's dictionary.
			UserId = userId;
			// Replaces the dictionary wholesale; nothing from an earlier user survives a
			// successful reload.
			ParmsByName = await GetUserParmsAsync(_dataContext, userId, cancellationToken);
		}

		/// <summary>
		/// Создает экземпляр Параметров Пользователя.
		/// </summary>
		/// <param name="dataContext">Контекст данных.</param>
		/// <param name="userId">Идентификатор пользователя.</param>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Параметры Пользователя.</returns>
		public static async Task<UserParms> CreateNewUserParmsAsync(IDataContext dataContext, long userId, CancellationToken cancellationToken = default)
		{
			// Static, so it leaves this instance untouched; the user id and rows go straight into
			// the new object's constructor.
			return new UserParms(userId, await GetUserParmsAsync(dataContext, userId, cancellationToken));
		}

		#endregion

		#region Работа с параметрами пользователя

		/// <summary>
		/// Устанавливает значение целочисленного параметра.
		/// </summary>
		/// <param name="parmName">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		public void SetLongValue(string parmName, long? value)
		{
			// This and the three setters below only add the stored context to the call; all other
			// behaviour belongs to the base overloads.
			SetLongValue(_dataContext, parmName, value);
		}

		/// <summary>
		/// Устанавливает значение строчного параметра.
		/// </summary>
		/// <param name="parmName">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		public void SetStringValue(string parmName, string value)
		{
			SetStringValue(_dataContext, parmName, value);
		}

		/// <summary>
		/// Устанавливает значение логического параметра.
		/// </summary>
		/// <param name="parmName">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		public void SetBoolValue(string parmName, bool value)
		{
			SetBoolValue(_dataContext, parmName, value);
		}

		/// <summary>
		/// Устанавливает значение да-нет параметра.
		/// </summary>
		/// <param name="parmName">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		public void SetYesNoValue(string parmName, bool value)
		{
			SetYesNoValue(_dataContext, parmName, value);
		}

		#endregion
	}
}

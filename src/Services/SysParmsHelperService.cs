/*
 * Loads the system-wide parameter rows, those whose IsnUserOwner equals -99, into the inherited
 * name-keyed dictionary, and routes the typed setters to base-class overloads that take this
 * instance's data context. LoadAsync fills this instance in place. CreateNewSysParmsAsync builds a
 * separate SysParms from a fresh read through whatever context the caller passes. Both go through
 * GetSysParmsAsync, so for the same database state they hold the same rows under the same
 * case-insensitive keys. LoadAsync must have run before reads through this instance see database
 * values.
 */
using System;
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
	/// Сервис доступа к параметрам системы в БД.
	/// Должен быть зарегистрирован как сервис областного жизненного цикла.
	/// </summary>
	/// <remarks>
	/// Ответственность за сброс кеша параметров лежит на вызывающем коде.
	/// Для этого необходимо использовать метод <see cref="CreateNewSysParmsAsync"/>,
	/// сохранить данные через <see cref="SysParms.SaveChangesAsync"/>
	/// и перепривязать зависимость <see cref="ISysParmsAccessor"/> к быревымой переменной в текущем скоупе.
	/// 
	/// A service for accessing system parameters in the database.
	/// Must be registered as a scoped lifecycle service.
	/// </summary>
	/// <remarks>
	/// Cache flushing responsibility lies with the calling code.
	/// To do this, use the <see cref="CreateNewSysParmsAsync"/> method,
	/// save the data through <see cref="SysParms.SaveChangesAsync"/>
	/// and rebind the <see cref="ISysParmsAccessor"/> dependency to an additional variable in the current scope.
	/// </remarks>
	public class SysParmsHelperService : SysParms
	{
		#region Поля и свойства

		/// <summary>
		/// Scoped context, used by LoadAsync for reading and handed to every setter, so reads and
		/// writes of one instance share one context.
		/// </summary>
		private readonly IDataContext _dataContext;

		#endregion

		#region Конструкторы и инициализация

		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		/// <param name="dataContext">Контекст данных.</param>
		public SysParmsHelperService(IDataContext dataContext)
		{
			_dataContext = dataContext;
		}

		/// <summary>
		/// Rows are read without change tracking and materialized before the dictionary is built.
		/// Keys ignore case, so "Foo" and "FOO" are the same parameter. Two rows whose names differ
		/// only in case make ToDictionary throw ArgumentException, and a null ParmName throws
		/// ArgumentNullException.
		/// </summary>
		private static async Task<IReadOnlyDictionary<string, IUserParms>> GetSysParmsAsync(IDataContext dataContext, CancellationToken cancellationToken = default)
		{
			return (await dataContext.UserParms.Where(p => p.IsnUserOwner == -99).AsNoTracking().ToListAsync(cancellationToken))
				.ToDictionary(p => p.ParmName, p => p, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Загружает значения системных параметров.
		/// </summary>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Задача.</returns>
		public async Task LoadAsync(CancellationToken cancellationToken = default)
		{
			// Replaces the whole dictionary instead of merging into it. Entries from an earlier
			// load are dropped, and a second call simply reloads.
			ParmsByName = await GetSysParmsAsync(_dataContext, cancellationToken);
		}

		/// <summary>
		/// Создает экземпляр Параметров Системы.
		/// </summary>
		/// <param name="dataContext">Контекст данных.</param>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		/// <returns>Параметры Системы.</returns>
		public static async Task<SysParms> CreateNewSysParmsAsync(IDataContext dataContext, CancellationToken cancellationToken = default)
		{
			// Static and independent of any service instance, so it can be called with a fresh
			// context; the result shares nothing with this object's dictionary.
			return new SysParms(await GetSysParmsAsync(dataContext, cancellationToken));
		}

		#endregion

		#region Работа с параметрами системы

		/// <summary>
		/// Устанавливает значение целочисленного системного параметра.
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
		/// Устанавливает значение строчного системного параметра.
		/// </summary>
		/// <param name="parmName">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		public void SetStringValue(string parmName, string value)
		{
			SetStringValue(_dataContext, parmName, value);
		}

		/// <summary>
		/// Устанавливает значение логического системного параметра.
		/// </summary>
		/// <param name="parmName">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		public void SetBoolValue(string parmName, bool value)
		{
			SetBoolValue(_dataContext, parmName, value);
		}

		/// <summary>
		/// Устанавливает значение да-нет системного параметра.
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

using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
	/// <summary>
	/// Логика аспектов для настройки полей протокола с указанием пользователя и даты создания/обновления сущности
	/// </summary>
	public class ProtocolFieldsGenerationLogic : MutationLogicAspectBase
	{
		/// <summary>
		/// Интерфейс сервиса для работы с сервером базы данных для получения серверного времени базы данных
		/// </summary>
		private readonly IDbDateTime _dbDateTime;
		/// <summary>
		/// Экземпляр класса, содержащего коллекции типов EF сущностей, для которых будет производиться настройка полей протоколирования создания и обновления
		/// </summary>
		private readonly AspectLogicTypesMap _aspectLogicTypesMap;

		/// <summary>
		/// Конструктор класса логики аспектов для настройки полей протокола с указанием пользователя и даты создания/обновления сущности
		/// </summary>
		/// <param name="dbDateTime">Интерфейс сервиса для работы с сервером базы данных для получения серверного времени базы данных</param>
		/// <param name="aspectLogicTypesMap">Экземпляр класса, содержащего коллекции типов EF сущностей, для которых будет производиться настройка полей протоколирования создания и обновления</param>
		public ProtocolFieldsGenerationLogic(IDbDateTime dbDateTime, AspectLogicTypesMap aspectLogicTypesMap)
		{
			_dbDateTime = dbDateTime;
			_aspectLogicTypesMap = aspectLogicTypesMap;
		}

		/// <inheritdoc />
		public override bool ApplyReverse => false;

		/// <summary>
		/// Асинхронный метод применения аспекта при создании подходящих под условие аспекта сущностей (только для сущностей с состоянием добавления или обновления)
		/// </summary>
		/// <param name="entityEntry">Метаданные отслеживаемой сущности </param>
		/// <param name="context">Контекст данных</param>
		public override async Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context)
		{
			// Only added or modified entries are stamped; deleted and unchanged entries keep their
			// protocol fields.
			if (entityEntry.State.IsAddOrUpdate())
			{
				IKeyedEntity entity = (IKeyedEntity)entityEntry.Entity;
				Type type = entity.GetDataContextMainInterface();
				// The indexer throws when the entity's main interface type has no fill mode
				// registered.
				ProtocolFieldsGenerationFillMode fillMode = _aspectLogicTypesMap.ProtocolFieldsGenerationSupportedTypes[type];
				long userNumber = context.GetDeloContext().User.UserId;
				// Server time is read once per entry, so the insert and update stamps of a new
				// record hold the same value.
				DateTime dateTime = await _dbDateTime.UtcNowAsync(context.CancellationToken);

				// Если добавление, то заполняем поля вставки
				if (entityEntry.State == EntityState.Added)
				{
					// The insert fields are written only for new records, so the creator and
					// creation time are never overwritten by a later change.
					if (fillMode == ProtocolFieldsGenerationFillMode.InsertOnly || fillMode == ProtocolFieldsGenerationFillMode.InsertAndUpdate)
					{
						entity["InsWho"]  = userNumber;
						entity["InsDate"] = dateTime;
					}
				}

				// Заполняем поля обновления
				if (fillMode == ProtocolFieldsGenerationFillMode.UpdateOnly || fillMode == ProtocolFieldsGenerationFillMode.InsertAndUpdate)
				{
					entity["UpdWho"]  = userNumber;
					entity["UpdDate"] = dateTime;
				}
			}
		}
	}
}

using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
	/// <summary>
	/// Логика аспектов для настройки уникальных полей, формируемых генератором GAR и присваивание значений полям связанных классификаторов родительского элемента 
	/// </summary>
	public class GenerationLogic : MutationLogicAspectBase
	{
		/// <summary>
		/// Экземпляр вспомогательного сервиса для работы с хранилищем данных через контекст данных
		/// </summary>
		private readonly DataContextHelperService _dataContextHelper;
		/// <summary>
		/// Экземпляр класса, содержащего коллекции типов EF сущностей, по которым будет формироваться уникальный номер GAR из отдельного счетчика и информации о родительских объектах для классификаторов
		/// </summary>
		private readonly AspectLogicTypesMap _aspectLogicTypesMap;

		/// <summary>
		/// Конструктор класса логики аспектов для настройки уникальных полей, формируемых генератором GAR и присваивание значений полям связанных классификаторов родительского элемента 
		/// </summary>
		/// <param name="dataContextHelper">Экземпляр вспомогательного сервиса для работы с хранилищем данных через контекст данных</param>
		/// <param name="aspectLogicTypesMap">Экземпляр класса, содержащего коллекции типов EF сущностей, по которым будет формироваться уникальный номер GAR из отдельного счетчика и информации о родительских объектах для классификаторов</param>
		public GenerationLogic(DataContextHelperService dataContextHelper, AspectLogicTypesMap aspectLogicTypesMap)
		{
			_dataContextHelper = dataContextHelper;
			_aspectLogicTypesMap = aspectLogicTypesMap;
		}

		/// <inheritdoc />
		public override bool ApplyReverse => false;

		/// <inheritdoc />
		public override bool ApplyFirst => true;

		/// <summary>
		/// Асинхронный метод применения аспекта при создании подходящих под условие аспекта сущностей (только для сущностей с состоянием, показывающим, что сущность перед сохраенением будет добавлена в репозиторий)
		/// </summary>
		/// <param name="entityEntry">Метаданные отслеживаемой сущности </param>
		/// <param name="context">Контекст данных</param>
		public override async Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context)
		{
			// Only records about to be inserted get a number; modified, deleted or unchanged
			// entries leave the number and hierarchy fields as they are.
			if (entityEntry.State == EntityState.Added)
			{
				IKeyedEntity entity = (IKeyedEntity)entityEntry.Entity;
				Type type = entity.GetDataContextMainInterface();
				(var propertyName, string tableName) = _aspectLogicTypesMap.GenerationSupportedTypes[type];
				// The sequence value is fetched before the additional action and the hierarchy
				// code, because both may depend on the number already being on the entity.
				long number = await _dataContextHelper.GetSeqAsync(tableName, context.CancellationToken);
				entity[propertyName] = number;

				if (_aspectLogicTypesMap.GenerationAdditionalActions.TryGetValue(type, out var additionalAction))
				{
					await additionalAction(entity, _dataContextHelper, context.CancellationToken);
				}

				// Запись иерархической классификации. Не для всех классификаторов.
				if (_aspectLogicTypesMap.ClassifGetParentMap.TryGetValue(type, out var getParentAction))
				{
					// A record with no parent keeps an empty prefix, so its code is built from its
					// own number alone and it becomes a root.
					string parentDue = "";
					var p1             = await getParentAction(_dataContextHelper, entity, context.CancellationToken);
					if (p1 != null)
					{
						parentDue    = (string)p1["Due"];
						entity["IsnHighNode"] = p1["IsnNode"];
					}

					// The child code is the parent code followed by the segment built from this
					// record's own number, so every ancestor's code is a prefix of its
					// descendants' codes.
					var newDue = parentDue + IdentityHelper.CreateDue(number);
					entity["Due"] = newDue;

					// The parent's layer plus one; a parent whose layer is null counts as -1,
					// which puts the child at layer 0, the same as a root.
					if (p1 != null)
					{
						entity["Layer"] = ((long?)p1["Layer"]).GetValueOrDefault(-1L) + 1L;
					}
					else
					{
						entity["Layer"] = 0L;
					}
				}
			}
		}
	}
}

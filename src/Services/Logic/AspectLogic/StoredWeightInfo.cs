using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

/// <summary>
/// Модель хранения информации об измениях в иерархии (дерево) объектов в дереве типов (для последующего пересчета по триггерным функциям)
/// </summary>
public sealed class StoredWeightInfo
{
	/// <summary>
	/// Конструктор для модели хранения информации об измениях в иерархии (дерево) объектов в дереве типов (для последующего пересчета по триггерным функциям)
	/// </summary>
	/// <param name="entity">Сущность</param>
	/// <param name="weightChanged">Признак изменения веса</param>
	/// <param name="changeWeightStraight">Признак изменения веса напрямую</param>
	/// <param name="groupId">Идентификатор группы</param>
	/// <param name="weightFieldName">Название поля вкса</param>
	/// <param name="weight">Вес</param>
	/// <param name="deleted">Признак удаления</param>
	/// <param name="set0to1">Признак установки 0 в 1 в базе данных</param>
	public StoredWeightInfo(IKeyedEntity entity, bool weightChanged, bool changeWeightStraight, int groupId, string weightFieldName, long? weight, bool deleted, bool set0to1)
	{
		Entity               = entity;
		WeightChanged        = weightChanged;
		ChangeWeightStraight = changeWeightStraight;
		GroupId              = groupId;
		WeightFieldName      = weightFieldName;
		Weight               = weight;
		Deleted              = deleted;
		Set0to1              = set0to1;
	}

	/// <summary>
	/// Сущность
	/// </summary>
	public IKeyedEntity Entity { get; }

	/// <summary>
	/// Признак изменения веса из a.weight в x.Weight
	/// </summary>
	public bool WeightChanged { get; }

	/// <summary>
	/// Признак изменения вес объекта (set Weight = ... )
	/// </summary>
	public bool ChangeWeightStraight { get; }

	/// <summary>
	/// Id Группы
	/// </summary>
	public int GroupId { get; }

	/// <summary>
	/// Имя поля вес
	/// </summary>
	public string WeightFieldName { get; }

	/// <summary>
	/// Вес
	/// </summary>
	public long? Weight { get; set; }

	/// <summary>
	/// Признак удаление
	/// </summary>
	public bool Deleted { get; set; }

	/// <summary>
	/// Признак был ли сделан set Weight = ... , и отличался ли вес от присвоенного в БД
	/// </summary>
	public bool HasChanges { get; set; }

	/// <summary>
	/// Признак для функций 0-1
	/// </summary>
	public bool Set0to1 { get; set; }
}

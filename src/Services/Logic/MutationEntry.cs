/*
 * Takes a snapshot of an EF Core change-tracker entry: the entity, its state and two dictionaries
 * that map property names to their original and current values. When the entry is not a base
 * entry, or saveOriginalCurrent is set, it also builds separate objects from those values with
 * PropertyValues.ToObject. For base entries without that flag, Original and Current stay null.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Delo.Platform.Storage.Services.Logic;

public class MutationEntry
{
    /// <summary>
    /// Both dictionaries are filled once, here, so they hold the values the tracker reports at
    /// construction time. Dictionary.Add would throw on a repeated property name.
    /// </summary>
    public MutationEntry(object entity, EntityState state, bool isBase,
        PropertyValues originalValues, PropertyValues currentValues, bool saveOriginalCurrent = false)
    {
        Entity = entity;
        State = state;
        IsBase = isBase;
        
        OriginalValues = new Dictionary<string, object>();
        foreach (var propertyInfo in originalValues.Properties)
        {
            OriginalValues.Add(propertyInfo.Name, originalValues[(propertyInfo.Name)]);
        }
        // The non-short-circuit | gives the same result as || here. Example: IsBase = true and
        // saveOriginalCurrent = false gives false, so Original is not built.
        if (!IsBase | saveOriginalCurrent)
        {
            Original = originalValues.ToObject();
        }


        CurrentValues = new Dictionary<string, object>();
        foreach (var propertyInfo in currentValues.Properties)
        {
            CurrentValues.Add(propertyInfo.Name, currentValues[(propertyInfo.Name)]);
        }
        if (!IsBase | saveOriginalCurrent)
        {
            Current = currentValues.ToObject();
        }
    }

    // Оригинальные значения
    public object Original { get; private set; }
    
    // Текущие значения из необработанной цепочки логик
    public object Current { get; private set; }

    // Статус
    public EntityState State { get; private set; }

    /// <summary>
    /// When true, Original and Current are left null unless the constructor was asked to keep them.
    /// </summary>
    public bool IsBase { get; private set; }
    
    // Найденная сущность, объект БД связанный с этими данными
    public object Entity { get; private set; }

    /// <summary>
    /// Filled for every entry, whatever IsBase is.
    /// </summary>
    public Dictionary<string, object> OriginalValues { get; private set; }

    public Dictionary<string, object> CurrentValues { get; private set; }
}

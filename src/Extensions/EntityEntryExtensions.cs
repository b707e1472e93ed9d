using System;
using System.Linq;

using JetBrains.Annotations;

using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Change-tracking helpers over EF Core entries. The Obsolete overloads take property names;
    /// prefer the IProperty overload of AnyFieldsChanged.
    /// </summary>
    public static class EntityEntryExtensions
    {
        /// <summary>
        /// Проверяет любое из указанных свойств на предмет того, что их значения в текущем и оригинальном объекте отличаются.
        /// Если имён свойств не задано или значения всех указанных свойств одинаковы, метод возвращает false
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propNames">Наименования свойств, одно из которых должно поменяться</param>
        /// <returns></returns>
        [Obsolete("Поддержка IProperty вместо названий свойств")]
        public static bool AnyFieldsChanged([NotNull] this EntityEntry entry, [NotNull] params string[] propNames)
        {
            // An empty list throws rather than returning false, whatever the summary says.
            if (propNames.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(propNames));

            var isChanged = false;
            foreach (var propName in propNames)
            {
                // Compares values instead of reading IsModified, so a property set back to its
                // original value counts as unchanged.
                var originalValue = entry.OriginalValues[propName];
                var currentValue = entry.CurrentValues[propName];
                if (!Equals(originalValue, currentValue))
                {
                    isChanged = true;
                    break;
                }
            }

            return isChanged;
        }

        [Obsolete("Поддержка IProperty вместо названий свойств")]
        public static bool AnyFieldsChangedAndExists([NotNull] this EntityEntry entry, [NotNull] params string[] propNames)
        {
            var isChanged = false;
            foreach (var propName in propNames)
            {
                // Names the entity does not have are skipped instead of throwing from the indexer.
                // Here an empty or missing-name list simply yields false.
                if (!entry.Properties.Any(p => p.Metadata.Name == propName))
                    continue;
                
                var originalValue = entry.OriginalValues[propName];
                var currentValue = entry.CurrentValues[propName];
                if (!Equals(originalValue, currentValue))
                {
                    isChanged = true;
                    break;
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Проверяет все измененные поля текущего объекта.
        /// Возвращает true, если какое-либо поле, не указанное в параметре propNames, было изменено.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propNames"></param>
        /// <returns></returns>
        [Obsolete("Поддержка IProperty вместо названий свойств")]
        public static bool AnyFieldsChangedExceptOf(this EntityEntry entry, [NotNull] params string[] propNames)
        {
            if (propNames.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(propNames));

            var isChanged = false;
            foreach (var prop in entry.Properties)
            {
                // Uses the IsModified flag, not a value comparison, unlike AnyFieldsChanged.
                if (propNames.Contains(prop.Metadata.Name))
                    continue;
                if (prop.IsModified)
                {
                    isChanged = true;
                    break;
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Проверяет все измененные поля текущего объекта.
        /// Возвращает true, если какое-либо поле, не указанное в параметре propNames, было изменено.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="original">Оригинальная сущность</param>
        /// <param name="propNames"></param>
        /// <returns></returns>
        public static bool AnyFieldsChangedAndNotNullExceptOf(this EntityEntry entry, 
                                                              [NotNull] IKeyedEntity original, 
                                                              [NotNull] params string[] propNames)
        {
            if (propNames.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(propNames));

            var hasChanges = false;
            // The entity must implement IKeyedEntity, or this cast throws. Values are read through
            // its name indexer and compared with the separately supplied original object.
            var currentEntity = (IKeyedEntity)entry.Entity;
            foreach (var prop in entry.Properties)
            {
                if (propNames.Contains(prop.Metadata.Name))
                    continue;

                var currentValue = currentEntity[prop.Metadata.Name];
                var originalValue = original[prop.Metadata.Name];

                // в базе будут проставлены только непустые поля, если были введены в сущность
                if (currentValue != null && !Equals(currentValue, originalValue))
                {
                    hasChanges = true;
                    break;
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// Проверяет только измененные поля текущего объекта.
        /// Возвращает false, если поля, указанные в параметре propNames были изменены, но остальные нет.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propNames"></param>
        /// <returns></returns>
        public static bool OnlyFieldsChanged(this EntityEntry entry, [NotNull] params string[] propNames)
        {
            if (propNames.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(propNames));

            // True only when the modified set exactly equals propNames. For example, with {A, B},
            // a change to A alone returns false. Names that are not properties of the entity are
            // ignored.
            foreach (var prop in entry.Properties)
            {
                if (propNames.Contains(prop.Metadata.Name) && !prop.IsModified)
                    return false;
                if (!propNames.Contains(prop.Metadata.Name) && prop.IsModified)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Проверяет все измененные поля текущего объекта.
        /// Возвращает true, если какое-либо поле, не указанное в параметре propNames, не является пустым.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propNames"></param>
        /// <returns></returns>
        [Obsolete("Поддержка IProperty вместо названий свойств")]
        public static bool AnyFieldsNotNullExceptOf(this EntityEntry entry, [NotNull] params string[] propNames)
        {
            if (propNames.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(propNames));

            var hasChanges = false;
            foreach (var prop in entry.Properties)
            {
                if (propNames.Contains(prop.Metadata.Name))
                    continue;

                // Only checks for non-null values; it does not test whether a property was
                // modified.
                var currentValue = prop.CurrentValue;

                if (currentValue != null)
                {
                    hasChanges = true;
                    break;
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// Проверяет любое из указанных свойств на предмет того, что их значения в текущем и оригинальном объекте отличаются.
        /// Если имён свойств не задано или значения всех указанных свойств одинаковы, метод возвращает false
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propNames">Свойства, одно из которых должно поменяться</param>
        /// <returns></returns>
        public static bool AnyFieldsChanged([NotNull] this EntityEntry entry, [NotNull] params IProperty[] propNames)
        {
            if (propNames.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(propNames));

            var isChanged = false;
            foreach (var propName in propNames)
            {
                var originalValue = entry.OriginalValues[propName];
                var currentValue = entry.CurrentValues[propName];
                if (!Equals(originalValue, currentValue))
                {
                    isChanged = true;
                    break;
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Проверяет любое из указанных свойств на предмет того, что их значения в текущем и оригинальном объекте отличаются.
        /// Если имён свойств не задано или значения всех указанных свойств одинаковы, метод возвращает false.
        /// Если объект только что добавлен в контекст БД, возвращается true.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="propNames">Наименования свойств, одно из которых должно поменяться</param>
        /// <returns></returns>
        public static bool IsAddedOrAnyFieldsChanged([NotNull] this EntityEntry entry, [NotNull] params string[] propNames)
        {
            // An added entry has no meaningful original values, so it is treated as changed
            // without comparison.
            if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
                return true;

            return AnyFieldsChanged(entry, propNames);
        }

        internal static string GetModifiedComment(this EntityEntry entry, [CanBeNull] params string[] propNames)
        {
            // The main interface name loses its first character to form the resource key prefix;
            // this assumes a name of at least one character. For example, "IDoc" gives the prefix
            // "Doc" and the key "Doc_Title_name".
            var entityName = ((IKeyedEntity)entry.Entity).GetMainInterface().Name;
            var entityPref = entityName.Substring(1, entityName.Length - 1);
            var computedFieldStr = string.Empty;
            // When no names are passed, every property is compared.
            if (propNames.NullableAny() == false)
            {
                propNames = entry.Properties.Select(p => p.Metadata.Name).ToArray();
            }

            foreach (var propName in propNames)
            {
                var oldValue = entry.OriginalValues[propName];
                var newValue = entry.CurrentValues[propName];
                if (!Equals(oldValue, newValue))
                {
                    if (!string.IsNullOrEmpty(computedFieldStr))
                        computedFieldStr += ", ";
                    // A missing resource gives null, so the entry then starts with an empty label.
                    var propNameLocalized = Resources.ResourceManager.GetString(entityPref + "_" + propName + "_name", Resources.Culture);
                    computedFieldStr += $"{propNameLocalized}: {ProtMessages.Was} {oldValue}, {ProtMessages.Became} {newValue}";
                }
            }

            return computedFieldStr;
        }

        /// <summary>
        /// Copies only the properties flagged modified. Copy order matters: setting IsModified
        /// before the values keeps the explicit flag from being overridden by EF's value
        /// comparison.
        /// </summary>
        internal static void ModifyEntryFromAnother(this EntityEntry entry, EntityEntry originalEntry)
        {
            foreach (var propOriginal in originalEntry.Properties)
            {
                if (propOriginal.IsModified)
                {
                    var propThis = entry.Property(propOriginal.Metadata.Name);
                    propThis.IsModified = propOriginal.IsModified;
                    propThis.OriginalValue = propOriginal.OriginalValue;
                    propThis.CurrentValue = propOriginal.CurrentValue;
                }
            }
        }

        /// <summary>
        /// ОРИГИНАЛЬНОЕ значение должно становиться ТЕКУЩИМ, при установке флага IsModified свойства в false
        /// </summary>
        /// <param name="entry"></param>
        internal static void ResetModifiedEntry(this EntityEntry entry)
        {
            foreach (var prop in entry.Properties)
            {
                if (prop.IsModified)
                {
                    // The original value is overwritten before the flag is cleared, so EF does not
                    // revert the current value when IsModified becomes false.
                    prop.OriginalValue = prop.CurrentValue;
                    prop.IsModified = false;
                }
            }
        }
    }
}

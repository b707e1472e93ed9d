/*
 * Validates additional-property values on one entity and fills in their defaults. The constructor
 * captures the descriptors, the entity, its docgroup and the column list of the entity's table.
 * Each instance check walks the docgroup's links and resolves each link's descriptor by id. It
 * maps the descriptor to a property name and skips names the table lacks. It then applies
 * type-specific rules, default values or the mandatory-fill check. The static DetachIfNoChanges
 * stops value rows from being saved when they hold nothing beyond their excluded fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services;

public class ArValueHelperService
{
    /// <summary>
    /// Maps each value interface to a one-letter code; the project and rc interfaces share "R".
    /// </summary>
    public static readonly Dictionary<Type, string> Owners = new()
    {
        { typeof(IArPrjValue), "R" },
        { typeof(IArRcValue), "R" },
        { typeof(IArOrganizValue), "O" },
        { typeof(IArRubricValue), "T" },
        { typeof(IArCitizenValue), "C" }
    };

    /// <summary>
    /// These are property names that DetachIfNoChanges ignores when it decides whether a value row
    /// holds any data, with one array per value interface.
    /// </summary>
    private static readonly string[] _arRcValueNamesWithoutCheckChanges = { "IsnRc", "RcKind" };
    private static readonly string[] _arPrjValueNamesWithoutCheckChanges = { "IsnPrj" };
    private static readonly string[] _arRubricValueNamesWithoutCheckChanges = { "IsnRefRubric" };
    private static readonly string[] _arOrganizValueNamesWithoutCheckChanges = { "IsnNode" };
    private static readonly string[] _arCitizenValueNamesWithoutCheckChanges = { "IsnCitizen" };

    /// <summary>
    /// The switch tests the interfaces in order, so an object implementing several of them gets the
    /// code of the first match; any other object yields null.
    /// </summary>
    public static string Owner(object entity) => entity switch
    {
        IArPrjValue => "R",
        IArRcValue => "R",
        IArOrganizValue => "O",
        IArRubricValue => "T",
        IArCitizenValue => "C",
        _ => null
    };

    private readonly DbModel _dbModel;
    private readonly ArDescript _arDescript;
    private readonly IKeyedEntity _entity;
    private readonly Docgroup _docgroup;
    private readonly IReadOnlyList<string> _columns;

    public ArValueHelperService(DbModel dbModel, ArDescript arDescript, IKeyedEntity entity, Docgroup docgroup)
    {
        _dbModel = dbModel;
        _arDescript = arDescript;
        _entity = entity ?? throw new ArgumentNullException(nameof(entity));
        // Columns are read once here; every method silently skips a descriptor whose property name
        // is not in this list.
        _columns = _dbModel.GetTableColumns(_entity.GetDataContextMainInterface());
        _docgroup = docgroup;
    }

    /// <summary>
    /// Runs only when UseListFlag is 1, lets null or empty text pass, and compares
    /// case-insensitively; with list {"Red"}, "red" passes while "Blue" throws
    /// AR_PROPERTY_NOT_IN_LIST.
    /// </summary>
    private static void CheckUseListFlag(IArDescript arDescript, string value)
    {
        if (arDescript.UseListFlag == 1
            && !string.IsNullOrEmpty(value)
            && !arDescript.ArValueLists.Any(p => p.Value.Equals(value, StringComparison.OrdinalIgnoreCase)))
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("AR_PROPERTY_NOT_IN_LIST", arDescript.UiName);
        }
    }

    private static void CheckDecUseListFlag(IArDescript arDescript, decimal? value)
    {
        // List entries are parsed with a comma decimal separator on every call, so an entry "1,5"
        // matches the value 1.5.
        var fp = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," };
        if (arDescript.UseListFlag == 1
            && value is not null
            && !arDescript.ArValueLists.Any(p => decimal.Parse(p.Value, fp) == value.Value))
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("AR_PROPERTY_NOT_IN_LIST", arDescript.UiName);
        }
    }

    private static void CheckMaxMinValues(IArDescript arDescript, decimal? value)
    {
        // Both bounds at zero means no range is set. A null value passes because comparisons with
        // null are false. With MinVal 1 and MaxVal 10.00, the value 12 throws OTHER_122 with "10",
        // since G29 drops trailing zeros.
        if (arDescript.MinVal == 0 && arDescript.MaxVal == 0)
        {
            return;
        }

        if (arDescript.MinVal is { } minVal && value < minVal)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_121", arDescript.UiName, $"{arDescript.MinVal.Value:G29}");
        }

        if (arDescript.MaxVal is { } maxVal && value > maxVal)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_122", arDescript.UiName, $"{arDescript.MaxVal.Value:G29}");
        }
    }

    private static IEnumerable<IArDocgroup> GetArDocgroupsByEntity(IKeyedEntity entity, Docgroup docgroup)
    {
        return GetArDocgroupsByEntity(entity.GetMainInterface(), docgroup);
    }

    private static IEnumerable<IArDocgroup> GetArDocgroupsByEntity<T>(Docgroup docgroup)
    {
        return GetArDocgroupsByEntity(typeof(T), docgroup);
    }

    /// <summary>
    /// Rubric values take their links from ArRubricDocgroups; every other type uses ArDocgroups.
    /// </summary>
    private static IEnumerable<IArDocgroup> GetArDocgroupsByEntity(Type t, Docgroup docgroup)
    {
        if (t == typeof(IArRubricValue))
        {
            return docgroup.ArRubricDocgroups;
        }

        return docgroup.ArDocgroups;
    }

    public void ApplyBaseLogic(IArDescript arDescript, string defaultValue = null)
    {
        var aliasName = arDescript.ApiName.AsPropertyName(arDescript.GqlApiName);

        if (!_columns.Contains(aliasName))
        {
            return; // если таблица не имеет искомой колонки
        }

        // The cast in each branch assumes the column holds the CLR type that matches ArType.
        var val = _entity[aliasName];

        // ArType is lowercased first, so "Text" and "TEXT" take the same branch.
        switch (arDescript.ArType.ToLower())
        {
            case "text":
                var textValue = (string)val;
                // The list check sees the value before the default is applied, so the default
                // itself is never checked against the list. Both null and empty text get replaced.
                CheckUseListFlag(arDescript, textValue);
                if (!string.IsNullOrEmpty(defaultValue) && string.IsNullOrEmpty(textValue))
                {
                    _entity[aliasName] = defaultValue;
                }
                break;
            case "flag":
                // A default that does not parse as long is ignored, and the property stays null.
                if (!string.IsNullOrWhiteSpace(defaultValue) && val == null && long.TryParse(defaultValue, out var l))
                {
                    _entity[aliasName] = l;
                }
                break;
            case "decimal":
                var decimalValue = (decimal?)val;
                // List and range checks run before the default is set, so a default outside the
                // range is stored unchecked.
                CheckDecUseListFlag(arDescript, decimalValue);
                CheckMaxMinValues(arDescript, decimalValue);
                if (!string.IsNullOrWhiteSpace(defaultValue) && decimalValue == null && decimal.TryParse(defaultValue, out var d))
                {
                    _entity[aliasName] = d;
                }
                break;
            case "date":
                var dateTime = (DateTime?)val;
                // A date carrying any time of day, such as 10:30, is rejected. A parsed default is
                // marked UTC and cut to its date.
                if (dateTime != null && dateTime.Value.TimeOfDay != TimeSpan.Zero)
                {
                    throw new InvalidOperationException($"Property {arDescript.UiName} is Date, not DateTime");
                }
                if (!string.IsNullOrWhiteSpace(defaultValue) && dateTime == null && DateTime.TryParse(defaultValue, out var date))
                {
                    _entity[aliasName] = DateTime.SpecifyKind(date, DateTimeKind.Utc).Date;
                }
                break;
            case "datetime":
                if (!string.IsNullOrWhiteSpace(defaultValue) && val == null && DateTime.TryParse(defaultValue, out var dateTimeValue))
                {
                    // SpecifyKind only relabels the parsed value as UTC; it does not shift the
                    // clock time.
                    _entity[aliasName] = DateTime.SpecifyKind(dateTimeValue, DateTimeKind.Utc);
                }
                break;
            default:
                throw new InvalidOperationException($"Property {arDescript.UiName} ({aliasName}) has invalid type {val.GetType().Name}");
        }
    }

    /// <summary>
    /// Проверяет выполнение обязательного заполнения обязательных полей дополнительных свойств
    /// </summary>
    public void CheckArMandatory(bool withBaseCheck = false)
    {
        // Names are collected rather than thrown at once, so a single OTHER_46 error lists every
        // missing property, one per line.
        List<string> mandatoryValues = new();

        foreach (var arDocgroup in GetArDocgroupsByEntity(_entity, _docgroup))
        {
            // An id that is absent from ArDescriptsById aborts the whole check, not just this
            // link.
            if (!_arDescript.ArDescriptsById.TryGetValue(arDocgroup.IsnArDescript.Value, out var par))
            {
                throw new InvalidOperationException($"ArDescript not found (IsnArDescript = {arDocgroup.IsnArDescript})");
            }

            var aliasName = par.ApiName.AsPropertyName(par.GqlApiName);

            if (!_columns.Contains(aliasName))
            {
                continue; // значение этого дополнительного свойства в классовый объект замапить не получилось -
                          // такого свойства нет в таблице
                          // description property compared to the object was not found in that object
            }

            var arValue = _entity[aliasName];

            // A property counts as missing only when it is mandatory and has no default. Null or
            // empty text counts as unfilled, while any other value, including 0, counts as filled.
            if (arDocgroup.ArMandatory == 1 && string.IsNullOrEmpty(arDocgroup.DefValue)
                && (arValue switch { null => true, string s => string.IsNullOrEmpty(s), _ => false }))
            {
                mandatoryValues.Add(par.UiName);
            }

            // The type rules run without defaults and only while no missing name has been found.
            // After the first one, later descriptors are no longer type-checked.
            if (mandatoryValues.Count == 0 && withBaseCheck)
            {
                ApplyBaseLogic(par);
            }
        }

        if (mandatoryValues.Count > 0)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_46", Environment.NewLine +
                string.Join("," + Environment.NewLine, mandatoryValues));
        }
    }

    /// <summary>
    /// Reports only whether any link in T's docgroup list is mandatory; no entity values are read.
    /// </summary>
    public static bool CheckArMandatory<T>(Docgroup docgroup)
        where T : IKeyedEntity
    {
        foreach (var arDocgroup in GetArDocgroupsByEntity<T>(docgroup))
        {
            if (arDocgroup.ArMandatory == 1)
            {
                return true;
            }
        }
        return false;
    }

    public void ApplyBaseLogic()
    {
        ApplyBaseLogic(true);
    }

    public void ApplyBaseLogic(bool withDefValue)
    {
        foreach (var arDocgroup in GetArDocgroupsByEntity(_entity, _docgroup))
        {
            if (!_arDescript.ArDescriptsById.TryGetValue(arDocgroup.IsnArDescript.Value, out var par))
            {
                throw new InvalidOperationException($"ArDescript not found (IsnArDescript = {arDocgroup.IsnArDescript.Value})");
            }

            // When withDefValue is false, null is passed, so values are validated but no default
            // is written.
            ApplyBaseLogic(par, withDefValue ? arDocgroup.DefValue : null);
        }
    }

    public static bool DetachIfNoChanges(EntityEntry entry)
    {
		// The excluded-name array is chosen by the entry's runtime type; any other type throws.
		var skipSaveValueIfUnSet = entry.Entity switch
		{
			IArPrjValue => _arPrjValueNamesWithoutCheckChanges,
			IArRcValue => _arRcValueNamesWithoutCheckChanges,
			IArRubricValue => _arRubricValueNamesWithoutCheckChanges,
			IArOrganizValue => _arOrganizValueNamesWithoutCheckChanges,
			IArCitizenValue => _arCitizenValueNamesWithoutCheckChanges,
			_ => throw new InvalidOperationException("The type " + entry.Entity.GetType().Name
				+ " is not recognized as valid type. {DetachIfNoChanges}")
		};

		// Detaches only entries that IsAddOrUpdate accepts and whose every field outside the
		// excluded names is null. It returns true in that case and false otherwise.
		if (entry.State.IsAddOrUpdate() && !entry.AnyFieldsNotNullExceptOf(skipSaveValueIfUnSet))
        {
            entry.State = Microsoft.EntityFrameworkCore.EntityState.Detached;

			// это нужно, чтобы не перетёрлись дополнительные поля проекта, если сохранять будем не через проект.
			switch (entry.Entity)
			{
				// Clearing the owner's reference removes the detached value from the object graph
				// reachable through its owner.
				case IArRcValue rcValue:
                    if (rcValue.DocRc is not null)
                        rcValue.DocRc.ArRcValue = null;
                    break;
				case IArPrjValue prjValue:
					if (prjValue.PrjRc is not null)
						prjValue.PrjRc.ArPrjValue = null;
					break;
				case IArRubricValue refRubricValue:
					if (refRubricValue.RefRubric is not null)
						refRubricValue.RefRubric.ArRubricValue = null;
					break;
				case IArOrganizValue organizValue:
					if (organizValue.OrganizCl is not null)
						organizValue.OrganizCl.ArOrganizValue = null;
					break;
				case IArCitizenValue citizenValue:
					if (citizenValue.Citizen is not null)
						citizenValue.Citizen.ArCitizenValue = null;
					break;
			}

			return true; // все поля null, кроме исключённых из проверки,
                         // поэтому зачем нам такой объект, если значения не содержит ничего (полезного)
        }
        return false;
    }
}

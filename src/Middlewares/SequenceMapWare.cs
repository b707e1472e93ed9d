/*
 * Before handing the mutation context to the next middleware, scans the change tracker for added
 * entities and records in the helper's SequenceMap those carrying caller-assigned temporary keys:
 * a single long key column, a formula string, or both. The rules object decides which types are
 * skipped, which column holds the key and which formula getter applies. A reused temporary key
 * throws InvalidOperationException, and an identity-generated key column is marked temporary and
 * remembered in the context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Middlewares;

public class SequenceMapWare : IMiddleware<MutationContext>
{
    private readonly DataContextHelperService _dataContextHelper;
    private readonly SequenceMapRules _rules;

    public SequenceMapWare(DataContextHelperService dataContextHelper, SequenceMapRules rules)
    {
        _dataContextHelper = dataContextHelper;
        _rules = rules;
    }

    /// <summary>
    /// Takes the key column from NotPkTypes if listed, otherwise from the model's primary key when
    /// it has exactly one column. Returns false when no column resolves or its value is not a long,
    /// letting the caller fall back to a formula-only entry.
    /// </summary>
    private bool AddSequenceMapLong(IKeyedEntity entity, Type mainInterface, DbModel model, string formulaKey, Func<IKeyedEntity, string> formulaGetStr, MutationContext context)
    {
        long value;
        string columnPk;
        if (_rules.NotPkTypes.TryGetValue(mainInterface, out var columnPkDue))
        {
            columnPk = columnPkDue;
        }
        //Если тип не найден может быть многоколоночный ключ или не определены атрибуты иначе
        else if (!model.TryGetPrimaryKeys(mainInterface, out var columnsPk) || columnsPk.Count != 1)
        {
            return false;
        }
        else
        {
            columnPk = columnsPk[0];
        }

        if (entity[columnPk] != null && entity[columnPk] is long l)
        {
            value = l;
        }
        else
        {
            return false;
        }

        // Temporary keys must be -10000 or lower: -10000 and -10005 pass, while -9999, 0 or any
        // positive id on an added entity aborts the whole pass.
        if (value > -10000)
        {
            throw new InvalidOperationException($"При создании сущности нельзя передавать значение больше чем -10000. ({mainInterface.FullName}, {columnPk}, {value})");
        }

        // Если в карте найдется запись с таким же ключем, то сообщаем об ошибке.
        if (_dataContextHelper.SequenceMap.Any(p => p.Value.Cik == value))
        {
            throw new InvalidOperationException($"Ключ {value} повторно используется в запросе.");
        }

        // Stores the temporary value and a getter that rereads the key column as long? later, with
        // formula key and getter, which may both be null.
        _dataContextHelper.SequenceMap.Add(entity, (value, (ent) => (long?)ent[columnPk], formulaKey, formulaGetStr));

        var anno = _dataContextHelper.DataContext.Entry(entity).Property(columnPk).Metadata
            .FindAnnotation("Generator");

        if (anno == null)
        {
            return true;
        }

        // Only the exact string identity marks the column temporary; a missing annotation or any
        // other value keeps the assigned value.
        if (anno.Value is string annoValue && annoValue == "identity")
        {
            // Нельзя одновременно установить значение вручную и сгенерировать новое, поэтому временное значение не сохраняется.
            // К концу запроса оно будет инициализировано.
            context.RememberTemporaryColumn(entity, columnPk);
            _dataContextHelper.DataContext.Entry(entity).Property(columnPk).IsTemporary = true;
        }

        return true;
    }

    private async Task InvokeAsync(MutationContext context)
    {
        // Runs when no CustomArgumentPassFromHeadLogic argument exists or its SplitLogic is false.
        if (!context.TryGetValue(out CustomArgumentPassFromHeadLogic customArg) || !customArg.SplitLogic)
        {
            var model = await _dataContextHelper.GetDbModelAsync(context.CancellationToken);

            foreach (var entry in context.Db.ChangeTracker.Entries())
            {
                if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
                {
                    IKeyedEntity entity = (IKeyedEntity)entry.Entity;

                    Type mainInterface = entity.GetMainInterface();
                    if (_rules.ExcludedTypes.Contains(mainInterface))
                    {
                        continue;
                    }

                    string? formulaKey = null;
                    Func<IKeyedEntity, string>? formulaGetStr = null;
                    if (_rules.FormulaTypes.TryGetValue(mainInterface, out var formulaKeyT) && entity[formulaKeyT.Item1] != null)
                    {
                        formulaKey = entity[formulaKeyT.Item1].ToString()!;
                        // Only a numeric value of -10000 or lower, e.g. -10005, gets a getter. A
                        // value like -500 leaves formulaGetStr null, though formulaKey still
                        // reaches the long-key entry.
                        if (long.TryParse(formulaKey, out var num) && num <= -10000)
                        {
                            // Если в карте найдется запись с таким же ключем, то сообщаем об ошибке.
                            if (_dataContextHelper.SequenceMap.Any(p => p.Value.FormulaKey == formulaKey))
                            {
                                throw new InvalidOperationException($"Ключ {formulaKey} повторно используется в запросе.");
                            }

                            formulaGetStr = formulaKeyT.Item2;
                        }
                    }

                    //если добавляем новую связанную единицу хранения
                    var result = AddSequenceMapLong(entity, mainInterface, model, formulaKey, formulaGetStr, context);
                    // If the long-key path succeeded, its entry already holds the formula data, so
                    // this fallback runs only when that path failed.
                    if (!result && formulaKey is not null && formulaGetStr is not null)
                    {
                        _dataContextHelper.SequenceMap.Add(entity, (null, null, formulaKey, formulaGetStr));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mapping completes before next runs, and an exception during mapping means next is never
    /// called.
    /// </summary>
    public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
    {
        await InvokeAsync(context);
        await next.Invoke(context);
    }
}

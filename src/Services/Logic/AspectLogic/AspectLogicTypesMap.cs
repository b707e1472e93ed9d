/*
 * Builds lookup tables for aspect logic from each injected provider collection, keyed by entity
 * type, or by string for weight changes. The constructor copies every provider's entries into the
 * matching dictionary. Most maps throw InvalidOperationException on a key seen twice, so one
 * duplicate makes construction fail. The two weight maps merge instead: parameter lists for one
 * type are concatenated, and weight-change column maps are combined, failing only when the same
 * column repeats for one key. The dictionaries are get-only properties but remain mutable
 * Dictionary instances.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Storage;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

public class AspectLogicTypesMap
{
    /// <summary>
    /// Providers are processed by kind in a fixed order: validation, generation, classif due,
    /// protocol fields, weight, weight change, delete child lists. A null sub-collection on a
    /// provider is skipped, except SupportedTypes of delete-child-list providers, which is iterated
    /// without a null check.
    /// </summary>
    public AspectLogicTypesMap(
        IEnumerable<IValidationLogicTypes> validationLogicTypes,
        IEnumerable<IGenerationLogicTypes> generationLogicTypes,
        IEnumerable<IProtocolFieldsGenerationLogicTypes> protocolFieldsGenerationLogicTypes,
        IEnumerable<IClassifDueLogicTypes> classifDueLogicTypes,
        IEnumerable<IWeightLogicTypes> weightLogicTypes,
        IEnumerable<IWeightChangeTypes> weightChangeTypes,
        IEnumerable<IDeleteChildListsLogicTypes> deleteChildListsSupportedTypes
    )
    {
        // One validation provider feeds three separate maps. A type may appear in several of them,
        // but only once within each map.
        foreach (var item in validationLogicTypes)
        {
            if (item.SupportedTypes != null)
                foreach (var supportedType in item.SupportedTypes)
                {
                    if (ValidationSupportedTypes.ContainsKey(supportedType.Key))
                        throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IValidationLogicTypes (SupportedTypes). {{{nameof(AspectLogicTypesMap)}}}");

                    ValidationSupportedTypes.Add(supportedType.Key, supportedType.Value);
                }

            if (item.AdditionalCheckSupportedTypes != null)
                foreach (var supportedType in item.AdditionalCheckSupportedTypes)
                {
                    if (ValidationAdditionalCheckSupportedTypes.ContainsKey(supportedType.Key))
                        throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IValidationLogicTypes (AdditionalCheckSupportedTypes). {{{nameof(AspectLogicTypesMap)}}}");

                    ValidationAdditionalCheckSupportedTypes.Add(supportedType.Key, supportedType.Value);
                }

            if (item.ClassifJoinSupportedTypes != null)
                foreach (var supportedType in item.ClassifJoinSupportedTypes)
                {
                    if (ValidationClassifJoinSupportedTypes.ContainsKey(supportedType.Key))
                        throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IValidationLogicTypes (ClassifJoinSupportedTypes). {{{nameof(AspectLogicTypesMap)}}}");

                    ValidationClassifJoinSupportedTypes.Add(supportedType.Key, supportedType.Value);
                }
        }

        foreach (var item in generationLogicTypes)
        {
            // The sequence name is required for every generation provider, even one with no
            // supported types or actions. Both null and empty values throw.
            var seqName = item.SeqName;
            if (string.IsNullOrEmpty(seqName))
                throw new InvalidOperationException($"{nameof(IGenerationLogicTypes.SeqName)} not initialized. {{{nameof(AspectLogicTypesMap)}}}");

            if (item.SupportedTypes != null)
                foreach (var supportedType in item.SupportedTypes)
                {
                    if (GenerationSupportedTypes.ContainsKey(supportedType.Key))
                        throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IGenerationLogicTypes (SupportedTypes). {{{nameof(AspectLogicTypesMap)}}}");

                    // The procedure name comes from the entry and the sequence name from the
                    // provider, so all types of one provider share it. For example, SeqName "S"
                    // with entries A→"p1" and B→"p2" gives A→("p1","S") and B→("p2","S").
                    var supportedTypeInfo = (supportedType.Value, seqName);
                    GenerationSupportedTypes.Add(supportedType.Key, supportedTypeInfo);
                }

            if (item.AdditionalActions != null)
                foreach (var additionalActions in item.AdditionalActions)
                {
                    if (GenerationAdditionalActions.ContainsKey(additionalActions.Key))
                        throw new InvalidOperationException($"Type {additionalActions.Key.FullName} already register in IGenerationLogicTypes (GenerationAdditionalActions). {{{nameof(AspectLogicTypesMap)}}}");

                    GenerationAdditionalActions.Add(additionalActions.Key, additionalActions.Value);
                }
        }


        // Classif due providers fill two independent maps: rights per type and parent lookup
        // functions per type. Each rejects duplicates on its own.
        foreach (var item in classifDueLogicTypes)
        {
            if (item.SupportedTypes != null)
                foreach (var supportedType in item.SupportedTypes)
                {
                    if (ClassifDueSupportedTypes.ContainsKey(supportedType.Key))
                        throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IClassifDueLogicTypes (SupportedTypes). {{{nameof(AspectLogicTypesMap)}}}");

                    ClassifDueSupportedTypes.Add(supportedType.Key, supportedType.Value);
                }

            if (item.ClassifGetParentMap != null)
                foreach (var supportedType in item.ClassifGetParentMap)
                {
                    if (ClassifGetParentMap.ContainsKey(supportedType.Key))
                        throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IClassifDueLogicTypes (ClassifGetParentMap). {{{nameof(AspectLogicTypesMap)}}}");

                    ClassifGetParentMap.Add(supportedType.Key, supportedType.Value);
                }
        }

        foreach (var item in protocolFieldsGenerationLogicTypes)
        {
            if (item.SupportedTypes != null)
                foreach (var supportedType in item.SupportedTypes)
                {
                    if (ProtocolFieldsGenerationSupportedTypes.ContainsKey(supportedType.Key))
                        throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IProtocolFieldsGenerationLogicTypes (SupportedTypes). {{{nameof(AspectLogicTypesMap)}}}");

                    ProtocolFieldsGenerationSupportedTypes.Add(supportedType.Key, supportedType.Value);
                }
        }

        // Weight parameters for one type may come from several providers. The list stored first is
        // the first provider's own instance, and later lists are appended into it. For example,
        // A→[w1] followed by A→[w2, w3] leaves A→[w1, w2, w3].
        foreach (var item in weightLogicTypes)
        {
            if (item.SupportedTypes != null)
                foreach (var supportedType in item.SupportedTypes)
                {
                    if (WeightSupportedTypes.TryGetValue(supportedType.Key, out var existingWeightsParams))
                    {
                        existingWeightsParams.AddRange(supportedType.Value);
                    }
                    else
                    {
                        WeightSupportedTypes.Add(supportedType.Key, supportedType.Value);
                    }
                }
        }

        // Weight-change entries with the same key are merged column by column into the first
        // stored WeightChangeParams instance. A column name already present for that key throws.
        foreach (var item in weightChangeTypes)
        {
            if (item.SupportedTypes != null)
                foreach (var supportedType in item.SupportedTypes)
                {
                    if (WeightChangeTypes.TryGetValue(supportedType.Key,
                            out WeightChangeParams? existingSupportedTypeParams))
                    {
                        foreach (KeyValuePair<string, WeightChangeLogic> fieldWithLogic in supportedType.Value
                                     .ColumnsWithLogic)
                        {
                            var anyPropWithLogic = existingSupportedTypeParams.ColumnsWithLogic
                                .TryGetValue(fieldWithLogic.Key, out var logic);
                            if (!anyPropWithLogic)
                            {
                                existingSupportedTypeParams.ColumnsWithLogic.Add(fieldWithLogic.Key,
                                    fieldWithLogic.Value);
                            }
                            else
                            {
                                throw new InvalidOperationException(
                                    $"Key {fieldWithLogic.Key} for type {supportedType.Key} already register in IWeightChangeTypes (SupportedTypes). {{{nameof(AspectLogicTypesMap)}}}");
                            }
                        }
                    }
                    else
                    {
                        WeightChangeTypes.Add(supportedType.Key, supportedType.Value);
                    }
                }
        }

        // Duplicate types throw here as in the other strict maps.
        foreach (var item in deleteChildListsSupportedTypes)
        {
            foreach (var supportedType in item.SupportedTypes)
            {
                if (DeleteChildListsSupportedTypes.ContainsKey(supportedType.Key))
                    throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IDeleteChildListsLogicTypes (SupportedTypes). {{{nameof(AspectLogicTypesMap)}}}");

                DeleteChildListsSupportedTypes.Add(supportedType.Key, supportedType.Value);
            }
        }
    }


    public Dictionary<Type, ValidationLogicInfo> ValidationSupportedTypes { get; } = new();

    public Dictionary<Type, ValidationLogicAdditionalInfo> ValidationAdditionalCheckSupportedTypes { get; } = new();

    public Dictionary<Type, Func<DataContextHelperService, long, CancellationToken, Task<IKeyedEntity?>>>
        ValidationClassifJoinSupportedTypes { get; } = new();

    /// <summary>
    /// GenerateProc is taken from the provider entry and SeqName from the provider itself.
    /// </summary>
    public Dictionary<Type, (string GenerateProc, string SeqName)> GenerationSupportedTypes { get; } = new();

    public Dictionary<Type, Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task>>
        GenerationAdditionalActions
    { get; } = new();

    public Dictionary<Type, ProtocolFieldsGenerationFillMode>
        ProtocolFieldsGenerationSupportedTypes { get; } = new();

    public Dictionary<Type, Func<DataContextHelperService, IKeyedEntity, CancellationToken, Task<IKeyedEntity?>>>
        ClassifGetParentMap { get; } = new();

    public Dictionary<Type, (TechRightBase TechRight, bool ConsiderUserGroup)> ClassifDueSupportedTypes { get; } =
        new();

    /// <summary>
    /// Holds the merged lists described above, so a type may carry parameters from several
    /// providers.
    /// </summary>
    public Dictionary<Type, List<WeightParamsRecord>> WeightSupportedTypes { get; } = new();

    /// <summary>
    /// Unlike the other maps, this one is keyed by string rather than Type.
    /// </summary>
    public Dictionary<string, WeightChangeParams> WeightChangeTypes { get; } = new();

    /// <summary>
    /// Each type maps to a list of functions that return related entities. The constructor stores
    /// the provider's list as given and does not merge lists across providers.
    /// </summary>
    public Dictionary<Type, List<Func<IDataContext, IKeyedEntity, Task<IEnumerable<IKeyedEntity>>>>>
        DeleteChildListsSupportedTypes { get; } = new();
}

/*
 * Builds, per instance, a table that gives each mutation logic aspect a number and the set of
 * entity types it applies to, drawn from the injected AspectLogicTypesMap. The constructor does
 * all the work, and SupportedTypes returns that same dictionary on every call.
 */
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic.Validation;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
    /// <summary>
    /// Карта использования аспектов логики мутаций для конфигурации
    /// </summary>
    // ReSharper disable once UnusedType.Global
    internal class MutationLogicAspectMapPartDelo : IMutationLogicAspectMapPart
    {
        private readonly AspectLogicTypesMap _aspectLogicTypesMap;
        private readonly Dictionary<Type, MutationLogicAspectMapItem> _supportedTypes;

        /// <summary>
        /// Карта использования аспектов логики мутаций для конфигурации
        /// </summary>
        public MutationLogicAspectMapPartDelo(AspectLogicTypesMap aspectLogicTypesMap)
        {
            _aspectLogicTypesMap = aspectLogicTypesMap;
            // The numbers rise from 100 to 160 in listing order. ClassifDeleteLogic takes the same
            // validation type set as ValidationLogic, and CheckLengthLogic gets null instead of a
            // type set. If aspectLogicTypesMap is null, reading its type sets throws
            // NullReferenceException, and a repeated aspect type would throw ArgumentException,
            // both during construction.
            _supportedTypes = new Dictionary<Type, MutationLogicAspectMapItem>()
            {
                {typeof(GenerationLogic), new MutationLogicAspectMapItem(100, _aspectLogicTypesMap.GenerationSupportedTypes.Keys)},
                {typeof(ValidationLogic), new MutationLogicAspectMapItem(110, _aspectLogicTypesMap.ValidationSupportedTypes.Keys)},
                {typeof(CheckLengthLogic), new MutationLogicAspectMapItem(111, null)},
                {typeof(ClassifCheckDueLogic), new MutationLogicAspectMapItem(120, _aspectLogicTypesMap.ClassifDueSupportedTypes.Keys)},
                {typeof(WeightLogic), new MutationLogicAspectMapItem(130, _aspectLogicTypesMap.WeightSupportedTypes.Keys)},
                {typeof(ClassifDeleteLogic), new MutationLogicAspectMapItem(140, _aspectLogicTypesMap.ValidationSupportedTypes.Keys)},
                {typeof(ProtocolFieldsGenerationLogic), new MutationLogicAspectMapItem(150, _aspectLogicTypesMap.ProtocolFieldsGenerationSupportedTypes.Keys)},
                {typeof(DeleteChildListsLogic), new MutationLogicAspectMapItem(160, _aspectLogicTypesMap.DeleteChildListsSupportedTypes.Keys)}
            };
        }

        /// <summary>
        /// Карта использования аспектов логики мутаций для конфигурации
        /// </summary>
        public Dictionary<Type, MutationLogicAspectMapItem> SupportedTypes => _supportedTypes;
    }
}

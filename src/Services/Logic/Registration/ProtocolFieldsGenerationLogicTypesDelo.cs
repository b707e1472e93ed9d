/*
 * Lists which entity interfaces take part in protocol field generation, and on which saves each
 * one does: inserts only, updates only, or both. The table is static and SupportedTypes returns
 * that same instance, so a change made through the property is seen by every instance. A type
 * without an entry has no fill mode in this table.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration;

internal class ProtocolFieldsGenerationLogicTypesDelo : IProtocolFieldsGenerationLogicTypes
{
    /// <summary>
    /// Keys are interface types, and Dictionary compares Type keys exactly. A lookup by a concrete
    /// entity class therefore finds nothing unless the caller first resolves the interface.
    /// </summary>
    private static readonly Dictionary<Type, ProtocolFieldsGenerationFillMode> _supportedTypes = new()
    {
        {typeof(IPrjStageCl), ProtocolFieldsGenerationFillMode.UpdateOnly},
        {typeof(IReminder), ProtocolFieldsGenerationFillMode.InsertOnly},
        {typeof(IPrjFolderItem), ProtocolFieldsGenerationFillMode.InsertOnly},
        {typeof(IPrjVisaSign), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(ITempRc), ProtocolFieldsGenerationFillMode.InsertOnly},
        {typeof(IOrganizCl), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(IDepartment), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(IContact), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(ICitizen), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(IRefUfolder), ProtocolFieldsGenerationFillMode.UpdateOnly},
        {typeof(IDosAcl), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(IDosJournal), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(IDosDoc), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(IDosRubric), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(IDossier), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(IProlongationReasonCl), ProtocolFieldsGenerationFillMode.InsertAndUpdate},
        {typeof(ISupportInfo), ProtocolFieldsGenerationFillMode.UpdateOnly},
    };

    public Dictionary<Type, ProtocolFieldsGenerationFillMode> SupportedTypes => _supportedTypes;
}

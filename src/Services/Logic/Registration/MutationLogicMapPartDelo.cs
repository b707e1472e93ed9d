using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
    /// <summary>
    /// The module's entities and the logic that saves each of them; an entity that is not here is
    /// saved by DeniedMutationLogic.
    /// </summary>
    internal class MutationLogicMapPartDelo : IMutationLogicMapPart
    {
        private static readonly List<MutationLogicMapPartItem> _supportedTypes =
        [
            new(_ => typeof(ClassifMutationLogic), ClassifMutationLogic.SupportedTypes.Keys),
            new(_ => typeof(ClassifMutationLogic2), ClassifMutationLogic2.SupportedTypes.Keys),
            new(_ => typeof(DepartmentMutationLogic), [typeof(IDepartment)]),
            new(_ => typeof(RubricClMutationLogic), [typeof(IRubricCl)]),
            new(_ => typeof(LinkClMutationLogic), [typeof(ILinkCl)]),
            new(_ => typeof(FormatClMutationLogic), [typeof(IFormatCl)]),
            new(_ => typeof(NomenklClMutationLogic), [typeof(INomenklCl)]),
            new(_ => typeof(CaCategoryMutationLogic), [typeof(ICaCategory)]),
            new(_ => typeof(ClassifItemTagMutationLogic), [typeof(IClassifItemTag)]),
            new(_ => typeof(ClassifITagClMutationLogic), [typeof(IClassifTagCl)]),
            new(_ => typeof(ClassifArValuesLogic), ClassifArValuesLogic.SupportedTypes.Keys),
            new(_ => typeof(ProtMutationLogic), ProtMutationLogic.SupportedTypes),
            new(_ => typeof(PermissiveMutationLogic), PermissiveMutationLogic.SupportedTypes),
            new(_ => typeof(CabinetFolderMutationLogic), CabinetFolderMutationLogic.SupportedTypes),
            new(_ => typeof(DocTemplatesMutationLogic), [typeof(IDocTemplates)]),
            new(_ => typeof(ObjTemplateMutationLogic), [typeof(IObjTemplate)]),
            new(_ => typeof(CbPrintInfoMutationLogic), [typeof(ICbPrintInfo)]),
            new(_ => typeof(CitizenEmailMutationLogic), [typeof(ICitizenEmail)]),
            new(_ => typeof(PassStopListMutationLogic), [typeof(IPassStopList)]),
            new(_ => typeof(ArDescriptMutationLogic), [typeof(IArDescript)]),
            // System parameters are the parameter rows of the owner -99; a user's own rows are not
            // matched here. The entry overrides, so that a logic mapped for every parameter row
            // leaves the system ones to this one.
            new(p => ((IUserParms)p).IsnUserOwner == -99 ? typeof(SysParmsMutationLogic) : typeof(DeniedMutationLogic), [typeof(IUserParms)], isOverride: true),
            new(_ => typeof(LicenseMutationLogic), [typeof(Licensing.ILicense)]),
            new(_ => typeof(CustomStorageMutationLogic), [typeof(ICustomStorage)]),
            new(_ => typeof(SupportInfoMutationLogic), [typeof(ISupportInfo)]),
            new(_ => typeof(AppHostMutationLogic), [typeof(IAppHost)]),
            new(_ => typeof(DeloOwnerMutationLogic), [typeof(IDeloOwner)]),
            new(_ => typeof(DepReplaceMutationLogic), [typeof(IDepReplace)]),
            new(_ => typeof(MedoParticipantMutationLogic), [typeof(IMedoParticipant)]),
            new(_ => typeof(MedoDispatcherProtMutationLogic), [typeof(IMedoDispatcherProt)]),
            new(_ => typeof(SevAssociationMutationLogic), [typeof(ISevAssociation)]),
            new(_ => typeof(SevReportMutationLogic), [typeof(ISevReport)]),
            new(_ => typeof(SevSubscribeMutationLogic), [typeof(ISevSubscribe)]),
            new(_ => typeof(DocRcMutationLogic), [typeof(IDocRc)]),
            new(_ => typeof(ArRcValueMutationLogic), [typeof(IArRcValue)]),
            new(_ => typeof(DocFolderItemMutationLogic), [typeof(IDocFolderItem)]),
            new(_ => typeof(DocDeletedMutationLogic), [typeof(IDocDeleted)]),
        ];

        public IReadOnlyList<MutationLogicMapPartItem> SupportedTypes => _supportedTypes;
    }
}

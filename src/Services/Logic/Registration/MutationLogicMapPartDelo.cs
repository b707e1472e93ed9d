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
            new(_ => typeof(ProcessTaskCompetitorMutationLogic), [typeof(IProcessTaskCompetitor)]),
            new(_ => typeof(PrjEndorseTaskMutationLogic), [typeof(IPrjEndorseTask)]),
            new(_ => typeof(PrjSignTaskMutationLogic), [typeof(IPrjSignTask)]),
            new(_ => typeof(PrjPrepTaskMutationLogic), [typeof(IPrjPrepTask)]),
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
            new(_ => typeof(DossierMutationLogic), [typeof(IDossier)]),
            new(_ => typeof(DosAclMutationLogic), [typeof(IDosAcl)]),
            new(_ => typeof(DosDocMutationLogic), [typeof(IDosDoc)]),
            new(_ => typeof(DosFolderItemMutationLogic), [typeof(IDosFolderItem)]),
            new(_ => typeof(DosJournalMutationLogic), [typeof(IDosJournal)]),
            new(_ => typeof(JournalMutationLogic), [typeof(IJournal)]),
            new(_ => typeof(RefSendMutationLogic), [typeof(IRefSend)]),
            new(_ => typeof(RefLinkMutationLogic), [typeof(IRefLink)]),
            new(_ => typeof(DosNumcreationMutationLogic), [typeof(IDosNumcreation)]),
            new(_ => typeof(DosRubricMutationLogic), [typeof(IDosRubric)]),
            new(_ => typeof(UserListsMutationLogic), UserListsMutationLogic.SupportedTypes),
            new(_ => typeof(UfolderMutationLogic), UfolderMutationLogic.SupportedTypes),
            new(_ => typeof(RefUfolderMutationLogic), [typeof(IRefUfolder)]),
            new(_ => typeof(SrchRequestMutationLogic), SrchRequestMutationLogic.SupportedTypes),
            new(_ => typeof(SrchViewMutationLogic), SrchViewMutationLogic.SupportedTypes),
            new(_ => typeof(UserSrchGroupMutationLogic), [typeof(IUserSrchGroup)]),
            new(_ => typeof(UserAuditMutationLogic), [typeof(IUserAudit)]),
            new(_ => typeof(NtfyMutationLogic), NtfyMutationLogic.SupportedTypes),
            new(_ => typeof(WapiSessionMutationLogic), [typeof(IWapiSession)]),
            new(_ => typeof(SttextListMutationLogic), SttextListMutationLogic.SupportedTypes),
            new(_ => typeof(UserMutationLogic), UserMutationLogic.SupportedTypes.Keys),
            new(_ => typeof(RefFileEdsMutationLogic), [typeof(IRefFileEds)]),
            new(_ => typeof(TempRcMutationLogic), [typeof(ITempRc)]),
            new(_ => typeof(BufFolderMutationLogic), BufFolderMutationLogic.SupportedTypes),
            new(_ => typeof(BufMessageMutationLogic), BufMessageMutationLogic.SupportedTypes),
            new(_ => typeof(MipaDigestMutationLogic), [typeof(IMipaDigest)]),
            new(_ => typeof(PrjRefRubricMutationLogic), [typeof(IPrjRefRubric)]),
            new(_ => typeof(PrjReturnMutationLogic), [typeof(IPrjReturn)]),
            new(_ => typeof(PrjFolderItemMutationLogic), [typeof(IPrjFolderItem)]),
            new(_ => typeof(PrjForumMutationLogic), [typeof(IPrjForum)]),
            new(_ => typeof(ArPrjValueMutationLogic), [typeof(IArPrjValue)]),
            new(_ => typeof(PrjRcMutationLogic), [typeof(IPrjRc)]),
            new(_ => typeof(PrjExecMutationLogic), [typeof(IPrjExec)]),
            new(_ => typeof(DosPrjMutationLogic), [typeof(IDosPrj)]),
            // rows of a registration card
            new(_ => typeof(DocExeMutationLogic), [typeof(IDocExe)]),
            new(_ => typeof(DocSignMutationLogic), [typeof(IDocSign)]),
            new(_ => typeof(DocWhoMutationLogic), [typeof(IDocWho)]),
            new(_ => typeof(RefVisaMutationLogic), [typeof(IRefVisa)]),
            new(_ => typeof(RefLetterMutationLogic), [typeof(IRefLetter)]),
            new(_ => typeof(RefSoispMutationLogic), [typeof(IRefSoisp)]),
            new(_ => typeof(RefRubricMutationLogic), [typeof(IRefRubric)]),
            new(_ => typeof(ArRubricValueMutationLogic), [typeof(IArRubricValue)]),
            new(_ => typeof(AcquaintanceMutationLogic), [typeof(IAcquaintance)]),
            new(_ => typeof(ForwardMutationLogic), [typeof(IForward)]),
            new(_ => typeof(RefAccessCardMutationLogic), [typeof(IRefAccessCard)]),
            new(_ => typeof(PackItemsMutationLogic), [typeof(IPackItems)]),
            new(_ => typeof(SendPackageMutationLogic), [typeof(ISendPackage)]),
            new(_ => typeof(ResolutionMutationLogic), [typeof(IResolution)]),
            new(_ => typeof(ReplyMutationLogic), [typeof(IReply)]),
            new(_ => typeof(ReminderMutationLogic), [typeof(IReminder)]),
            new(_ => typeof(RepeatResMutationLogic), [typeof(IRepeatRes)]),
            new(_ => typeof(ProlongationMutationLogic), [typeof(IProlongation)]),
            new(_ => typeof(DocRcMutationLogic), [typeof(IDocRc)]),
            new(_ => typeof(ArRcValueMutationLogic), [typeof(IArRcValue)]),
            new(_ => typeof(DocFolderItemMutationLogic), [typeof(IDocFolderItem)]),
            new(_ => typeof(DocDeletedMutationLogic), [typeof(IDocDeleted)]),
            // a project's signature (Kind Sign) and visa share one row type
            new(p => ((IPrjVisaSign)p).Kind == VisaSignKind.Sign ? typeof(PrjSignMutationLogic) : typeof(PrjVisaMutationLogic), [typeof(IPrjVisaSign)]),
            new(_ => typeof(PrjNumcreationMutationLogic), [typeof(IPrjNumcreation)]),
            new(_ => typeof(NumcreationMutationLogic), [typeof(INumcreation)]),
            new(_ => typeof(InventoryMutationLogic), [typeof(IInventory)]),
        ];

        public IReadOnlyList<MutationLogicMapPartItem> SupportedTypes => _supportedTypes;
    }
}

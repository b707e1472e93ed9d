/*
 * Holds a fixed registry of the entity types whose ordering value can be changed, keyed by the
 * interface name that nameof produces, such as "IBufFolder" or "IDosRubric". Each entry is a
 * WeightChangeParams built from three parts: the name of an identifier property, a lambda that
 * turns a database object into an IQueryable of that same interface, and a map from an ordering
 * field name to a WeightChangeLogic or null. The table is built once in a static initializer, and
 * every instance exposes it through the IWeightChangeTypes property. No other state is kept, and
 * no method call has to come first.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;


namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
  /// <summary>
  /// Implements IWeightChangeTypes purely as a lookup table; it has no constructor logic or methods
  /// besides the one property, so adding support for a new entity means adding one entry to the
  /// dictionary below.
  /// </summary>
  internal class WeightChangeTypesDelo : IWeightChangeTypes
  {
    /// <summary>
    /// Static readonly, so the dictionary is built on first use of the class and shared by every
    /// instance. Keys use the default ordinal, case-sensitive string comparer, so a caller must
    /// pass the exact interface name (for example "IRefFile", not "RefFile"). Duplicate keys in
    /// this initializer would throw at type initialization. In each entry, the first argument is
    /// the identifier property name, such as IsnLclassif, IsnNode or Securlevel. The inner map is
    /// keyed by the ordering field's name, and since nameof yields only the member name,
    /// nameof(IArCategory.Weight) and nameof(IArClsField.Weight) both give "Weight". A null
    /// WeightChangeLogic marks the plain case. A list gives one or more field names: one for
    /// IDosDoc (IsnDossier), two for IAddress (IsnOwner, KindOwner). IDepartment is the only entry
    /// with two ordering fields. Its OrderNum logic also takes a predicate that is true only when
    /// IsnCabinet is null or 0, so a department with IsnCabinet 5 yields false.
    /// </summary>
    private static readonly Dictionary<string, WeightChangeParams> _supportedTypes = new Dictionary<string, WeightChangeParams>()
    {
      { nameof(IBufFolder), new WeightChangeParams(nameof(IBufFolder.IsnFolder), db => db.AsQueryable<IBufFolder>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //nameof(IBufFolder.Weight) - смена веса добавляет фильтрацию по доп. полям
                             { nameof(IBufFolder.Weight), new WeightChangeLogic(new List<string>() { nameof(IBufFolder.KindFolder)}) }
						   }) },
      { nameof(IDocTemplates), new WeightChangeParams(nameof(IDocTemplates.IsnTemplate), db => db.AsQueryable<IDocTemplates>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IDocTemplates.Weight), null }
						   }) },
      { nameof(IMedoNodeCl), new WeightChangeParams(nameof(IMedoNodeCl.IsnLclassif), db => db.AsQueryable<IMedoNodeCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IMedoNodeCl.Weight), null }
						   }) },
      { nameof(ISevReportEvent), new WeightChangeParams(nameof(ISevReportEvent.IsnLclassif), db => db.AsQueryable<ISevReportEvent>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(ISevReportEvent.Weight), null }
						   }) },
      { nameof(ISignKindCl), new WeightChangeParams(nameof(ISignKindCl.IsnLclassif), db => db.AsQueryable<ISignKindCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(ISignKindCl.Weight), null }
						   }) },
      { nameof(IProlongationReasonCl), new WeightChangeParams(nameof(IProlongationReasonCl.IsnLclassif), db => db.AsQueryable<IProlongationReasonCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IProlongationReasonCl.Weight), null }
						   }) },
      { nameof(IStatusExecCl), new WeightChangeParams(nameof(IStatusExecCl.IsnLclassif), db => db.AsQueryable<IStatusExecCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IStatusExecCl.Weight), null }
						   }) },
      { nameof(IStatusReplyCl), new WeightChangeParams(nameof(IStatusReplyCl.IsnLclassif), db => db.AsQueryable<IStatusReplyCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IStatusReplyCl.Weight), null }
						   }) },
      { nameof(IVisaTypeCl), new WeightChangeParams(nameof(IVisaTypeCl.IsnLclassif), db => db.AsQueryable<IVisaTypeCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IVisaTypeCl.Weight), null }
						   }) },
      { nameof(IDosStatusCl), new WeightChangeParams(nameof(IDosStatusCl.IsnLclassif), db => db.AsQueryable<IDosStatusCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IDosStatusCl.Weight), null }
						   }) },
      { nameof(IFileTypeCl), new WeightChangeParams(nameof(IFileTypeCl.IsnLclassif), db => db.AsQueryable<IFileTypeCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IFileTypeCl.Weight), null }
						   }) },
      { nameof(IAddressVidCl), new WeightChangeParams(nameof(IAddressVidCl.IsnLclassif), db => db.AsQueryable<IAddressVidCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IAddressVidCl.Weight), null }
						   }) },
      { nameof(IDocvidCl), new WeightChangeParams(nameof(IDocvidCl.IsnLclassif), db => db.AsQueryable<IDocvidCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IDocvidCl.Weight), null }
						   }) },
      { nameof(ISrchGroup), new WeightChangeParams(nameof(ISrchGroup.IsnGroup), db => db.AsQueryable<ISrchGroup>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(ISrchGroup.Weight), null }
						   }) },
      { nameof(IFileCategoryCl), new WeightChangeParams(nameof(IFileCategoryCl.IsnLclassif), db => db.AsQueryable<IFileCategoryCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IFileCategoryCl.Weight), null }
						   }) },
      { nameof(IAddrCategoryCl), new WeightChangeParams(nameof(IAddrCategoryCl.IsnLclassif), db => db.AsQueryable<IAddrCategoryCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IAddrCategoryCl.Weight), null }
						   }) },
      { nameof(ILinkCl), new WeightChangeParams(nameof(ILinkCl.IsnLclassif), db => db.AsQueryable<ILinkCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(ILinkCl.Weight), null }
						   }) },
      { nameof(ISecurityCl), new WeightChangeParams(nameof(ISecurityCl.Securlevel), db => db.AsQueryable<ISecurityCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(ISecurityCl.Weight), null }
						   }) },
      { nameof(INotifyCl), new WeightChangeParams(nameof(INotifyCl.IsnLclassif), db => db.AsQueryable<INotifyCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(INotifyCl.Weight), null }
						   }) },
      { nameof(IOrgTypeCl), new WeightChangeParams(nameof(IOrgTypeCl.IsnLclassif), db => db.AsQueryable<IOrgTypeCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IOrgTypeCl.Weight), null }
						   }) },
      { nameof(IReestrtypeCl), new WeightChangeParams(nameof(IReestrtypeCl.IsnLclassif), db => db.AsQueryable<IReestrtypeCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IReestrtypeCl.Weight), null }
						   }) },
      { nameof(IResprjPriorityCl), new WeightChangeParams(nameof(IResprjPriorityCl.IsnLclassif), db => db.AsQueryable<IResprjPriorityCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IResprjPriorityCl.Weight), null }
						   }) },
      { nameof(IResprjStatusCl), new WeightChangeParams(nameof(IResprjStatusCl.IsnLclassif), db => db.AsQueryable<IResprjStatusCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IResprjStatusCl.Weight), null }
						   }) },
      { nameof(IResolutionCategoryCl), new WeightChangeParams(nameof(IResolutionCategoryCl.IsnLclassif), db => db.AsQueryable<IResolutionCategoryCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IResolutionCategoryCl.Weight), null }
						   }) },
      { nameof(IDeliveryCl), new WeightChangeParams(nameof(IDeliveryCl.IsnLclassif), db => db.AsQueryable<IDeliveryCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(IDeliveryCl.Weight), null }
						   }) },
      { nameof(INomenklCl), new WeightChangeParams(nameof(INomenklCl.IsnLclassif), db => db.AsQueryable<INomenklCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //стандартная смена веса
                             { nameof(INomenklCl.Weight), null }
						   }) },
      { nameof(IResolution), new WeightChangeParams(nameof(IResolution.IsnResolution), db => db.AsQueryable<IResolution>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //nameof(IResolution.Weight) - смена веса добавляет фильтрацию по доп. полям
                             { nameof(IResolution.Weight), new WeightChangeLogic(new List<string>() { nameof(IResolution.IsnRefDoc)}) }
						   }) },
      { nameof(IDosDoc), new WeightChangeParams(nameof(IDosDoc.IsnDosDoc), db => db.AsQueryable<IDosDoc>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //nameof(IDosDoc.Weight) - смена веса добавляет фильтрацию по доп. полям
                             { nameof(IDosDoc.Weight), new WeightChangeLogic(new List<string>() { nameof(IDosDoc.IsnDossier)}) }
						   }) },
      { nameof(IDosRubric), new WeightChangeParams(nameof(IDosRubric.IsnDosRubric), db => db.AsQueryable<IDosRubric>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //nameof(IDosRubric.Ordernum) - смена веса добавляет фильтрацию по доп. полям
                             { nameof(IDosRubric.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IDosRubric.IsnDossier)}) }
						   }) },
      { nameof(IReply), new WeightChangeParams(nameof(IReply.IsnResolution), db => db.AsQueryable<IReply>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             //nameof(IReply.OrderExec) - смена веса добавляет фильтрацию по доп. полям
                             { nameof(IReply.OrderExec), new WeightChangeLogic(new List<string>() { nameof(IReply.IsnResolution)}) }
						   }) },
      { nameof(IArCategory), new WeightChangeParams(nameof(IArCategory.IsnNode), db => db.AsQueryable<IArCategory>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IArCategory.Weight), new WeightChangeLogic(new List<string>() { nameof(IArCategory.IsnHighNode)}) }
						   }) },
      { nameof(IArClsField), new WeightChangeParams(nameof(IArClsField.IsnField), db => db.AsQueryable<IArClsField>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IArCategory.Weight), new WeightChangeLogic(new List<string>() { nameof(IArClsField.IsnClsObject)}) }
						   }) },
      { nameof(IContact), new WeightChangeParams(nameof(IContact.IsnContact), db => db.AsQueryable<IContact>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IContact.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IContact.IsnOrganiz)}) }
						   }) },
      { nameof(IAddress), new WeightChangeParams(nameof(IAddress.IsnAddress), db => db.AsQueryable<IAddress>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IAddress.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IAddress.IsnOwner), nameof(IAddress.KindOwner)}) }
						   }) },
      { nameof(IDocgroupCl), new WeightChangeParams(nameof(IDocgroupCl.IsnNode), db => db.AsQueryable<IDocgroupCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IDocgroupCl.Weight), new WeightChangeLogic(new List<string>() { nameof(IDocgroupCl.IsnHighNode)}) }
						   }) },
      { nameof(IRubricCl), new WeightChangeParams(nameof(IRubricCl.IsnNode), db => db.AsQueryable<IRubricCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRubricCl.Weight), new WeightChangeLogic(new List<string>() { nameof(IRubricCl.IsnHighNode)}) }
						   }) },
      { nameof(IRegionCl), new WeightChangeParams(nameof(IRegionCl.IsnNode), db => db.AsQueryable<IRegionCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRegionCl.Weight), new WeightChangeLogic(new List<string>() { nameof(IRegionCl.IsnHighNode)}) }
						   }) },
      { nameof(ICitstatusCl), new WeightChangeParams(nameof(ICitstatusCl.IsnNode), db => db.AsQueryable<ICitstatusCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(ICitstatusCl.Weight), new WeightChangeLogic(new List<string>() { nameof(ICitstatusCl.IsnHighNode)}) }
						   }) },
      { nameof(IOrganizCl), new WeightChangeParams(nameof(IOrganizCl.IsnNode), db => db.AsQueryable<IOrganizCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IOrganizCl.Weight), new WeightChangeLogic(new List<string>() { nameof(IOrganizCl.IsnHighNode)}) }
						   }) },
      { nameof(ISrchCategory), new WeightChangeParams(nameof(ISrchCategory.IsnNode), db => db.AsQueryable<ISrchCategory>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(ISrchCategory.Weight), new WeightChangeLogic(new List<string>() { nameof(ISrchCategory.IsnHighNode)}) }
						   }) },
      { nameof(ISrchViewDesc), new WeightChangeParams(nameof(ISrchViewDesc.IsnViewDesc), db => db.AsQueryable<ISrchViewDesc>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(ISrchViewDesc.Ordernum), new WeightChangeLogic(new List<string>() { nameof(ISrchViewDesc.IsnView)}) }
						   }) },
      { nameof(ISrchGroupItem), new WeightChangeParams(nameof(ISrchGroupItem.IsnGroup), db => db.AsQueryable<ISrchGroupItem>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(ISrchGroupItem.Weight), new WeightChangeLogic(new List<string>() { nameof(ISrchGroupItem.IsnGroup)}) }
						   }) },
      { nameof(ISttext), new WeightChangeParams(nameof(ISttext.IsnSttext), db => db.AsQueryable<ISttext>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(ISttext.Weight), new WeightChangeLogic(new List<string>() { nameof(ISttext.IsnSttextList)}) }
						   }) },
      { nameof(ISttextList), new WeightChangeParams(nameof(ISttextList.IsnSttextList), db => db.AsQueryable<ISttextList>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(ISttextList.Weight), new WeightChangeLogic(new List<string>() { nameof(ISttextList.IsnUser)}) }
						   }) },
      { nameof(IPrjExec), new WeightChangeParams(nameof(IPrjExec.IsnPrjExec), db => db.AsQueryable<IPrjExec>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IPrjExec.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IPrjExec.IsnPrj)}) }
						   }) },
      { nameof(IPrjRefRubric), new WeightChangeParams(nameof(IPrjRefRubric.IsnPrjRefRubric), db => db.AsQueryable<IPrjRefRubric>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IPrjRefRubric.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IPrjRefRubric.IsnRefPrj)}) }
						   }) },
      { nameof(IPrjRefSend), new WeightChangeParams(nameof(IPrjRefSend.IsnPrjRefSend), db => db.AsQueryable<IPrjRefSend>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IPrjRefSend.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IPrjRefSend.IsnRefDoc)}) }
						   }) },
      { nameof(IPrjVisaSign), new WeightChangeParams(nameof(IPrjVisaSign.IsnPrjVisaSign), db => db.AsQueryable<IPrjVisaSign>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IPrjVisaSign.Weight), new WeightChangeLogic(new List<string>() { nameof(IPrjVisaSign.IsnPrj)}) }
						   }) },
      { nameof(IRefRubric), new WeightChangeParams(nameof(IRefRubric.IsnRefRubric), db => db.AsQueryable<IRefRubric>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRefRubric.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IRefRubric.IsnRefDoc)}) }
						   }) },
      { nameof(IRefSend), new WeightChangeParams(nameof(IRefSend.IsnRefSend), db => db.AsQueryable<IRefSend>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRefSend.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IRefSend.IsnRefDoc)}) }
						   }) },
      { nameof(IAcquaintance), new WeightChangeParams(nameof(IAcquaintance.IsnAcquaintance), db => db.AsQueryable<IAcquaintance>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IAcquaintance.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IAcquaintance.IsnDoc)}) }
						   }) },
      { nameof(IRefCorresp), new WeightChangeParams(nameof(IRefCorresp.IsnRefCorresp), db => db.AsQueryable<IRefCorresp>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRefCorresp.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IRefCorresp.CorrespKind), nameof(IRefCorresp.IsnDocInp)}) }
						   }) },
      { nameof(IRefVisa), new WeightChangeParams(nameof(IRefVisa.IsnRefVisa), db => db.AsQueryable<IRefVisa>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRefVisa.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IRefVisa.IsnDocOut)}) }
						   }) },
      { nameof(IRefSoisp), new WeightChangeParams(nameof(IRefSoisp.IsnRefSoisp), db => db.AsQueryable<IRefSoisp>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRefSoisp.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IRefSoisp.IsnDocOut)}) }
						   }) },
      { nameof(IRefLetter), new WeightChangeParams(nameof(IRefLetter.IsnRefLetter), db => db.AsQueryable<IRefLetter>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRefLetter.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IRefLetter.IsnDocInp)}) }
						   }) },
      { nameof(IDocSign), new WeightChangeParams(nameof(IDocSign.IsnDocSign), db => db.AsQueryable<IDocSign>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IDocSign.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IDocSign.IsnDoc)}) }
						   }) },
      { nameof(IDocWho), new WeightChangeParams(nameof(IDocWho.IsnDocWho), db => db.AsQueryable<IDocWho>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IDocWho.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IDocWho.IsnDoc)}) }
						   }) },
      { nameof(IDocExe), new WeightChangeParams(nameof(IDocExe.IsnDocExe), db => db.AsQueryable<IDocExe>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IDocExe.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IDocExe.IsnDoc)}) }
						   }) },
      { nameof(INtfyUserEmail), new WeightChangeParams(nameof(INtfyUserEmail.IsnNtfyUserEmail), db => db.AsQueryable<INtfyUserEmail>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(INtfyUserEmail.Weight), new WeightChangeLogic(new List<string>() { nameof(INtfyUserEmail.IsnUser)}) }
						   }) },
      { nameof(IListItems), new WeightChangeParams(nameof(IListItems.IsnList), db => db.AsQueryable<IListItems>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IListItems.Weight), new WeightChangeLogic(new List<string>() { nameof(IListItems.IsnList)}) }
						   }) },
      { nameof(ISendPackage), new WeightChangeParams(nameof(ISendPackage.IsnPackage), db => db.AsQueryable<ISendPackage>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(ISendPackage.OrderNum), new WeightChangeLogic(new List<string>() { nameof(ISendPackage.IsnPackage)}) }
						   }) },
      { nameof(IPackItems), new WeightChangeParams(nameof(IPackItems.IsnPackitem), db => db.AsQueryable<IPackItems>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IPackItems.OrderNum), new WeightChangeLogic(new List<string>() { nameof(IPackItems.IsnPackitem)}) }
						   }) },
      { nameof(IRefLink), new WeightChangeParams(nameof(IRefLink.IsnRefLink), db => db.AsQueryable<IRefLink>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRefLink.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IRefLink.IsnRefDoc), nameof(IRefLink.KindDoc)}) }
						   }) },
      { nameof(IUserOrganiz), new WeightChangeParams(nameof(IUserOrganiz.IsnLclassif), db => db.AsQueryable<IUserOrganiz>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IUserOrganiz.Weight), new WeightChangeLogic(new List<string>() { nameof(IUserOrganiz.IsnLclassif), nameof(IUserOrganiz.FuncNum)}) }
						   }) },
      { nameof(IUserDep), new WeightChangeParams(nameof(IUserDep.IsnLclassif), db => db.AsQueryable<IUserDep>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IUserDep.Weight), new WeightChangeLogic(new List<string>() { nameof(IUserDep.IsnLclassif), nameof(IUserDep.FuncNum)}) }
						   }) },
      { nameof(IDepartment), new WeightChangeParams(nameof(IDepartment.IsnNode), db => db.AsQueryable<IDepartment>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IDepartment.Weight), new WeightChangeLogic(new List<string>() { nameof(IDepartment.IsnHighNode)}) },
                             { nameof(IDepartment.OrderNum), new WeightChangeLogic(new List<string>() { nameof(IDepartment.IsnCabinet)}, d => ((IDepartment)d).IsnCabinet == null || ((IDepartment)d).IsnCabinet == 0) }
						   }) },
      { nameof(IRefFile), new WeightChangeParams(nameof(IRefFile.IsnRefFile), db => db.AsQueryable<IRefFile>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IRefFile.Ordernum), new WeightChangeLogic(new List<string>() { nameof(IRefFile.IsnRefDoc), nameof(IRefFile.KindDoc)}) }
						   }) },
      { nameof(ICitizenEmail), new WeightChangeParams(nameof(ICitizenEmail.IsnCitizenEmail), db => db.AsQueryable<ICitizenEmail>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(ICitizenEmail.Ordernum), new WeightChangeLogic(new List<string>() { nameof(ICitizenEmail.IsnCitizen)}) }
						   }) },
      { nameof(IClassifTagCl), new WeightChangeParams(nameof(IClassifTagCl.IsnClassifTag), db => db.AsQueryable<IClassifTagCl>(),
                           new Dictionary<string, WeightChangeLogic>()
                           {
                             { nameof(IClassifTagCl.OrderNum), new WeightChangeLogic(new List<string>() { nameof(IClassifTagCl.ClassifId)}) }
						   }) }
    };

    /// <summary>
    /// Returns the same shared static dictionary on every call, not a copy. Any entry a caller
    /// adds, removes or replaces would be seen by every instance, so callers should only read from
    /// it.
    /// </summary>
    public Dictionary<string, WeightChangeParams> SupportedTypes => _supportedTypes;
  }
}

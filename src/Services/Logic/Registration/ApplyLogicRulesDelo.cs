/*
 * Supplies two sets of generation settings through IGenerationLogicTypes, each made of a sequence
 * name, a table from entity type to the name of one of its properties, and optional per-type
 * asynchronous actions. GenerationLogicTypesDelo covers many classifier and document entities
 * under "seq_classif" and adds one action for contacts. GenerationLogicTypesNtfy covers only
 * notification events under "seq_ntfy" and has no actions. Both tables are static, so every
 * instance hands out the same dictionary objects, and a change made through one instance is seen
 * by all.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
    /// <inheritdoc />
    // ReSharper disable once UnusedType.Global
    internal class GenerationLogicTypesDelo : IGenerationLogicTypes
    {
        /// <summary>
        /// Each entry pairs an entity interface with a property name taken through nameof, so
        /// renaming the property on the interface updates the entry. Most types use an Isn-prefixed
        /// property, but ISecurityCl uses Securlevel and ISevCollision uses CollisionCode. A
        /// collection initializer calls Add, so a repeated type would throw when the class is first
        /// initialized.
        /// </summary>
        private static readonly Dictionary<Type, string> _supportedTypes = new()
        {
            {typeof(IAddress), nameof(IAddress.IsnAddress)},
            {typeof(IAddrCategoryCl), nameof(IAddrCategoryCl.IsnLclassif)},
            {typeof(IArCategory), nameof(IArCategory.IsnNode)},
            {typeof(IArCls), nameof(IArCls.IsnLclassif)},
            {typeof(IArClsControl), nameof(IArClsControl.IsnControl)},
            {typeof(IArClsField), nameof(IArClsField.IsnField)},
            {typeof(IArDescript), nameof(IArDescript.IsnArDescript)},
            {typeof(IArDocgroup), nameof(IArDocgroup.IsnArDocgroup)},
            {typeof(IArValueList), nameof(IArValueList.IsnArValueList)},
            {typeof(ICabinet), nameof(ICabinet.IsnCabinet)},
            {typeof(IFolder), nameof(IFolder.IsnFolder)},
            {typeof(ICaCategory), nameof(ICaCategory.IsnCaCategory)},
            {typeof(ICalendarCl), nameof(ICalendarCl.IsnCalendar)},
            {typeof(ICitizenStatus), nameof(ICitizenStatus.IsnCitStat)},
            {typeof(ICitstatusCl), nameof(ICitstatusCl.IsnNode)},
            {typeof(ICitizen), nameof(ICitizen.IsnCitizen)},
            {typeof(IDeliveryCl), nameof(IDeliveryCl.IsnLclassif)},
            {typeof(IDepartment), nameof(IDepartment.IsnNode)},
            {typeof(IDocgroupCl), nameof(IDocgroupCl.IsnNode)},
            {typeof(IDocvidCl), nameof(IDocvidCl.IsnLclassif)},
            {typeof(IEdsCategoryCl), nameof(IEdsCategoryCl.IsnLclassif)},
            {typeof(IFileCategoryCl), nameof(IFileCategoryCl.IsnLclassif)},
            {typeof(IFileTypeCl), nameof(IFileTypeCl.IsnLclassif)},
            {typeof(IAddressVidCl), nameof(IAddressVidCl.IsnLclassif)},
            {typeof(IFormatCl), nameof(IFormatCl.IsnLclassif)},
            {typeof(INomenklCl), nameof(INomenklCl.IsnLclassif)},
            {typeof(INotifyCl), nameof(INotifyCl.IsnLclassif)},
            {typeof(IOrganizCl), nameof(IOrganizCl.IsnNode)},
            {typeof(IBankRecvisit), nameof(IBankRecvisit.IsnBankRecv)},
            {typeof(IOrgTypeCl), nameof(IOrgTypeCl.IsnLclassif)},
            {typeof(IPrjStageCl), nameof(IPrjStageCl.IsnLclassif)},
            // The process tasks of every kind (and their competitors): a task's key is unique
            // among all kinds, so one sequence numbers them.
            {typeof(IProcessTask), nameof(IProcessTask.IsnProcessTask)},
            {typeof(IPrjEndorseTask), nameof(IPrjEndorseTask.IsnProcessTask)},
            {typeof(IPrjSignTask), nameof(IPrjSignTask.IsnProcessTask)},
            {typeof(IPrjPrepTask), nameof(IPrjPrepTask.IsnProcessTask)},
            {typeof(IProcessTaskCompetitor), nameof(IProcessTaskCompetitor.IsnProcessTaskCompetitor)},
            {typeof(IReestrtypeCl), nameof(IReestrtypeCl.IsnLclassif)},
            {typeof(IRegionCl), nameof(IRegionCl.IsnNode)},
            {typeof(IResolutionCategoryCl), nameof(IResolutionCategoryCl.IsnLclassif)},
            {typeof(IResprjPriorityCl), nameof(IResprjPriorityCl.IsnLclassif)},
            {typeof(IResprjStatusCl), nameof(IResprjStatusCl.IsnLclassif)},
            {typeof(IRubricCl), nameof(IRubricCl.IsnNode)},
            {typeof(ISecurityCl), nameof(ISecurityCl.Securlevel)},
            {typeof(ISevChannel), nameof(ISevChannel.IsnLclassif)},
            {typeof(ISevCollision), nameof(ISevCollision.CollisionCode)},
            {typeof(ISevParticipant), nameof(ISevParticipant.IsnLclassif)},
            {typeof(ISevRule), nameof(ISevRule.IsnLclassif)},
            {typeof(ISignKindCl), nameof(ISignKindCl.IsnLclassif)},
            {typeof(IStatusExecCl), nameof(IStatusExecCl.IsnLclassif)},
            {typeof(IStatusReplyCl), nameof(IStatusReplyCl.IsnLclassif)},
            {typeof(IVisaTypeCl), nameof(IVisaTypeCl.IsnLclassif)},
            {typeof(IMedoNodeCl), nameof(IMedoNodeCl.IsnLclassif)},
            {typeof(IObjTemplate), nameof(IObjTemplate.IsnObjTemplate)},
            {typeof(ISttext), nameof(ISttext.IsnSttext)},
            {typeof(ISrchView), nameof(ISrchView.IsnView)},
            {typeof(ISrchViewDesc), nameof(ISrchViewDesc.IsnViewDesc)},
            {typeof(INtfyPeriodicity), nameof(INtfyPeriodicity.IsnPeriodicity)},
            {typeof(INtfySubscription), nameof(INtfySubscription.IsnSubscription)},
            {typeof(IDosStatusCl), nameof(IDosStatusCl.IsnLclassif)},
            {typeof(ISevSubscribe), nameof(ISevSubscribe.IsnSubscribe)},
            {typeof(IProlongationReasonCl), nameof(IProlongationReasonCl.IsnLclassif)},
            {typeof(ISrchRequest), nameof(ISrchRequest.IsnRequest)},
            {typeof(IUserLists), nameof(IUserLists.IsnList)}
        };

        /// <summary>
        /// Actions keyed by entity type, each receiving the entity, a DataContextHelperService for
        /// loading related data, and a cancellation token; only IContact has one here.
        /// </summary>
        private static readonly Dictionary<Type, Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task>> _additionalActions = new()
        {
            {
                typeof(IContact),
                async (obj, dch, ct) =>
                {
                    // The cast throws InvalidCastException if this action is reached with an
                    // entity that is not an IContact, so it must only be looked up by the IContact
                    // key.
                    var contact = (IContact)obj;
                    // The organization reference may not be loaded on the object, so it is read
                    // through the data context and stored on the contact for the steps below.
                    if (contact.OrganizCl == null)
                        contact.OrganizCl = await dch.GetEntityFromReferenceAsync(contact, contactDb => contactDb.OrganizCl, ct);

                    // Nothing changes when there is no organization, when the organization has no
                    // node key, or when Ordernum is anything but zero, so only a contact with
                    // Ordernum 0 can take over the organization's key.
                    if (contact.OrganizCl == null || contact.OrganizCl.IsnNode == null || contact.Ordernum != 0)
                        return;

                    // Loads the organization's contacts and checks whether any of them already
                    // carries the organization's IsnNode as its IsnContact.
                    var isExistsForOrganiz = (await dch.GetCollectionAsync(contact.OrganizCl, orgDb => orgDb.Contacts, ct)).Any(c => c.IsnContact == contact.OrganizCl.IsnNode);

                    // Example: organization IsnNode 42, contact Ordernum 0, and no existing
                    // contact with IsnContact 42, so this contact gets IsnContact 42; if one
                    // already has 42, the contact keeps its current value.
                    if (!isExistsForOrganiz)
                        contact.IsnContact = contact.OrganizCl.IsnNode;
                }
            }
        };

        /// <inheritdoc/>
        public string SeqName { get; } = "seq_classif";

        /// <inheritdoc/>
        public Dictionary<Type, string> SupportedTypes => _supportedTypes;

        /// <inheritdoc/>
        public Dictionary<Type, Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task>> AdditionalActions => _additionalActions;
    }

    /// <inheritdoc />
    internal class GenerationLogicTypesNtfy : IGenerationLogicTypes
    {
        /// <summary>
        /// A single entry: notification events, paired with the IsnEvent property name.
        /// </summary>
        private static readonly Dictionary<Type, string> _supportedTypes = new()
        {
            {typeof(INtfyEvent), nameof(INtfyEvent.IsnEvent)}
        };

        /// <inheritdoc/>
        public string SeqName { get; } = "seq_ntfy";

        /// <inheritdoc/>
        public Dictionary<Type, string> SupportedTypes => _supportedTypes;

        /// <inheritdoc/>
        public Dictionary<Type, Func<IKeyedEntity, DataContextHelperService, CancellationToken, Task>> AdditionalActions => null;
    }
}

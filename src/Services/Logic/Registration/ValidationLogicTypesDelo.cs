/*
 * Supplies fixed lookup tables that tell a validation pipeline which entity interface types it
 * handles and how to handle each one. The main table gives each type its key field, a factory for
 * a query over that type's records, two optional field-name lists, flags for the deleted,
 * protected and node checks, and optional extra flag names. A second table attaches custom async
 * checks to a few of those types, and a third maps some types to a function that loads one record
 * by its numeric id. All three tables are static dictionaries built once, when the class is first
 * used, and every instance exposes the same objects through the interface properties.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
    /// <summary>
    /// Has no instance state and no behaviour beyond returning the static tables, so any number of
    /// instances act the same. Keys are interface types and Dictionary compares Type objects
    /// exactly, so a lookup matches only when the caller passes that same interface Type, not a
    /// class that implements it. Supporting a new type means adding a row to the main registry and,
    /// where needed, a row under the same key in the other two tables. Six tree-shaped types key on
    /// "IsnNode" and set checkIsNode: true; most flat classifiers key on "IsnLclassif". ICitizen,
    /// IContact, IAddress and IBankRecvisit pass null for both field lists. IMedoNodeCl passes null
    /// for the first list and only "Directory" for the second. IOrganizCl and IClassifTagCl pass
    /// one more list argument than the other rows. The query lambdas are not run here; each builds
    /// its IQueryable only when a consumer calls it with a data context.
    /// </summary>
    internal class ValidationLogicTypesDelo : IValidationLogicTypes
    {
        /// <summary>
        /// Registry of validated record types, keyed by the entity interface type; each type
        /// appears at most once, since a duplicate key makes the static initializer throw and the
        /// class fails to load. The first argument names the key field and the second builds the
        /// query over that type's records. Entries without a node check pass checkIsNode: false, and
        /// entries without extra flags pass additionalFlagsForCheck: null.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Type, ValidationLogicInfo> _supportedTypes = new()
        {
            {
                typeof(IOrganizCl), new ValidationLogicInfo("IsnNode", db => db.AsQueryable<IOrganizCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, null, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: true, additionalFlagsForCheck: null)
            },
            {
                typeof(ICitstatusCl), new ValidationLogicInfo("IsnNode", db => db.AsQueryable<ICitstatusCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: true, additionalFlagsForCheck: null)
            },
            {
                typeof(IDepartment), new ValidationLogicInfo("IsnNode", db => db.AsQueryable<IDepartment>(), new System.Collections.Generic.List<string> { "ClassifName" }, null, checkDeleted: true, checkProtected: true, checkIsNode: true, additionalFlagsForCheck: null)
            },
            {
                typeof(IDocgroupCl), new ValidationLogicInfo("IsnNode", db => db.AsQueryable<IDocgroupCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: true, additionalFlagsForCheck: null)
            },
            {
                typeof(IRegionCl), new ValidationLogicInfo("IsnNode", db => db.AsQueryable<IRegionCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, null, checkDeleted: true, checkProtected: true, checkIsNode: true, additionalFlagsForCheck: null)
            },
            {
                typeof(IRubricCl), new ValidationLogicInfo("IsnNode", db => db.AsQueryable<IRubricCl>(), new System.Collections.Generic.List<string> { "ClassifName", "RubricCode" }, new System.Collections.Generic.List<string> { "RubricCode" }, checkDeleted: true, checkProtected: true, checkIsNode: true, additionalFlagsForCheck: null)
            },
            {
                typeof(IArDescript), new ValidationLogicInfo("IsnArDescript", db => db.AsQueryable<IArDescript>(), new System.Collections.Generic.List<string> { "UiName", "ApiName" }, null, checkDeleted: false, checkProtected: false, checkIsNode: false, new System.Collections.Generic.List<string> { "IsMultiline", "UiReadonly", "NoCopy" })
            },
            {
                typeof(IStatusReplyCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IStatusReplyCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IStatusExecCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IStatusExecCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(ISecurityCl), new ValidationLogicInfo("Securlevel", db => db.AsQueryable<ISecurityCl>(), new System.Collections.Generic.List<string> { "GrifName" }, new System.Collections.Generic.List<string> { "GrifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, new System.Collections.Generic.List<string> { "EdsFlag", "EncryptFlag", "Confidentional" })
            },
            {
                typeof(IPrjStageCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IPrjStageCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: false, checkProtected: false, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IFileCategoryCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IFileCategoryCl>(), new System.Collections.Generic.List<string> { "Name" }, new System.Collections.Generic.List<string> { "Name" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IFormatCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IFormatCl>(), new System.Collections.Generic.List<string> { "FormatTname", "FormatGname" }, null, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IDocvidCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IDocvidCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, null, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IEdsCategoryCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IEdsCategoryCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IReestrtypeCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IReestrtypeCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, new System.Collections.Generic.List<string> { "FlagType", "GroupMail" })
            },
            {
                typeof(IAddrCategoryCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IAddrCategoryCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IFileTypeCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IFileTypeCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IAddressVidCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IAddressVidCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IUserCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IUserCl>(), new System.Collections.Generic.List<string> { "ClassifName", "SurnamePatron" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(ILinkCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<ILinkCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IVisaTypeCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IVisaTypeCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IResolutionCategoryCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IResolutionCategoryCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IResprjPriorityCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IResprjPriorityCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IResprjStatusCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IResprjStatusCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(INomenklCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<INomenklCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, null, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(INotifyCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<INotifyCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IDeliveryCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IDeliveryCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IOrgTypeCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IOrgTypeCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(ISignKindCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<ISignKindCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IProlongationReasonCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IProlongationReasonCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IClassifTagCl), new ValidationLogicInfo("IsnClassifTag", db => db.AsQueryable<IClassifTagCl>(), new System.Collections.Generic.List<string> { "Name" }, null, new System.Collections.Generic.List<string> { "Name" }, checkDeleted: true, checkProtected: false, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(ICitizen), new ValidationLogicInfo("IsnCitizen", db => db.AsQueryable<ICitizen>(), null, null, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IContact), new ValidationLogicInfo("IsnContact", db => db.AsQueryable<IContact>(), null, null, checkDeleted: true, checkProtected: false, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IAddress), new ValidationLogicInfo("IsnAddress", db => db.AsQueryable<IAddress>(), null, null, checkDeleted: true, checkProtected: false, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IBankRecvisit), new ValidationLogicInfo("IsnBankRecv", db => db.AsQueryable<IBankRecvisit>(), null, null, checkDeleted: false, checkProtected: false, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IDocTemplates), new ValidationLogicInfo("IsnTemplate", db => db.AsQueryable<IDocTemplates>(), new System.Collections.Generic.List<string> { "NameTemplate" }, null, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IMedoNodeCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IMedoNodeCl>(), null, new System.Collections.Generic.List<string> { "Directory" }, checkDeleted: true, checkProtected: true, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(INtfyPeriodicity), new ValidationLogicInfo("IsnPeriodicity", db => db.AsQueryable<INtfyPeriodicity>(), new System.Collections.Generic.List<string> { "Name" }, new System.Collections.Generic.List<string> { "Name" }, checkDeleted: true, checkProtected: false, checkIsNode: false, additionalFlagsForCheck: null)
            },
            {
                typeof(IDosStatusCl), new ValidationLogicInfo("IsnLclassif", db => db.AsQueryable<IDosStatusCl>(), new System.Collections.Generic.List<string> { "ClassifName" }, new System.Collections.Generic.List<string> { "ClassifName" }, checkDeleted: true, checkProtected: true, checkIsNode: false, new System.Collections.Generic.List<string> { "ClearCabinet" })
            }
        };
        /// <summary>
        /// Custom async checks for three types: IDepartment, IContact and IArDescript, each of
        /// which also has a row in the main registry. Every lambda takes the same five parameters
        /// (e, c, db, dch, ct), so the checks share one delegate shape even though their target
        /// methods differ. DepartmentMutationLogic.CheckAsync receives all five. The IContact and
        /// IArDescript checks drop c and forward only e, db, dch and ct. The second constructor
        /// argument is the method group CheckDeleteContact for IContact and null for the other two
        /// types. A type with no row here gets no custom check from this table, and because keys
        /// must be unique, each type can carry only one such pair.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Type, ValidationLogicAdditionalInfo> _additionalCheckSupportedTypes = new()
        {
            {
                typeof(IDepartment), new ValidationLogicAdditionalInfo(
                    (e, c, db, dch, ct) => MutationLogic.DepartmentMutationLogic.CheckAsync(e, c, db, dch, ct),
                    null)
            },
            {
                typeof(IContact), new ValidationLogicAdditionalInfo(
                    (e, c, db, dch, ct) => MutationLogic.ClassifMutationLogic2.CheckContactAsync(e, db, dch, ct),
                    MutationLogic.ClassifMutationLogic2.CheckDeleteContact)
            },
            {
                typeof(IArDescript), new ValidationLogicAdditionalInfo(
                    (e, c, db, dch, ct) => ClassifMutationLogic.CheckArDescriptAsync(e, db, dch, ct),
                    null)
            }
        };
        /// <summary>
        /// Maps a type to an async loader that fetches one record of that type by a long id and
        /// returns it as IKeyedEntity. IOrganizCl, IRegionCl and IRubricCl load through
        /// GetEntityByKeyAsync on the named column "IsnNode", the same key field their rows use in
        /// the main registry. The other five types (IStatusReplyCl, IStatusExecCl,
        /// IResprjPriorityCl, ICitizen, IContact) load through GetEntityByPrimaryKeyAsync. Each
        /// lambda awaits the typed call and returns its result, which turns a Task of the concrete
        /// interface into the shared Task&lt;IKeyedEntity&gt; signature, since Task&lt;T&gt; is not
        /// covariant. For example, typeof(IRegionCl) with id 42 runs
        /// dchs.GetEntityByKeyAsync&lt;IRegionCl&gt;("IsnNode", 42, ct). IDepartment and
        /// IDocgroupCl also key on "IsnNode" in the main registry but have no loader here, so a
        /// caller finds no entry for them.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Type, Func<DataContextHelperService, long, CancellationToken, Task<IKeyedEntity>>> _classifJoinSupportedTypes = new()
        {
            {
                typeof(IOrganizCl), async (DataContextHelperService dchs, long isn, CancellationToken ct) => await dchs.GetEntityByKeyAsync<IOrganizCl>("IsnNode", isn, ct)
            },
            {
                typeof(IRegionCl), async (DataContextHelperService dchs, long isn, CancellationToken ct) => await dchs.GetEntityByKeyAsync<IRegionCl>("IsnNode", isn, ct)
            },
            {
                typeof(IRubricCl), async (DataContextHelperService dchs, long isn, CancellationToken ct) => await dchs.GetEntityByKeyAsync<IRubricCl>("IsnNode", isn, ct)
            },
            {
                typeof(IStatusReplyCl), async (DataContextHelperService dchs, long isn, CancellationToken ct) => await dchs.GetEntityByPrimaryKeyAsync<IStatusReplyCl>(isn, ct)
            },
            {
                typeof(IStatusExecCl), async (DataContextHelperService dchs, long isn, CancellationToken ct) => await dchs.GetEntityByPrimaryKeyAsync<IStatusExecCl>(isn, ct)
            },
            {
                typeof(IResprjPriorityCl), async (DataContextHelperService dchs, long isn, CancellationToken ct) => await dchs.GetEntityByPrimaryKeyAsync<IResprjPriorityCl>(isn, ct)
            },
            {
                typeof(ICitizen), async (DataContextHelperService dchs, long isn, CancellationToken ct) => await dchs.GetEntityByPrimaryKeyAsync<ICitizen>(isn, ct)
            },
            {
                typeof(IContact), async (DataContextHelperService dchs, long isn, CancellationToken ct) => await dchs.GetEntityByPrimaryKeyAsync<IContact>(isn, ct)
            }
        };

        /// <summary>
        /// Returns the static registry itself on every call, not a copy. Any caller that adds,
        /// removes or replaces an entry through this property changes what every instance, and
        /// every later caller, sees for the rest of the process.
        /// </summary>
        public System.Collections.Generic.Dictionary<System.Type, ValidationLogicInfo> SupportedTypes => _supportedTypes;

        /// <summary>
        /// Returns only the Type object. No wrapper instance is created here, so the consumer
        /// decides whether and how to build one from this type.
        /// </summary>
        public System.Type ResourceManagerWrapperType => typeof(ResourceManagerWrapperDelo);

        /// <summary>
        /// Returns the same static table of custom checks on every call. Because entries are
        /// matched by the exact interface key, a type present in SupportedTypes but absent from
        /// this table simply has no custom check.
        /// </summary>
        public System.Collections.Generic.Dictionary<System.Type, ValidationLogicAdditionalInfo> AdditionalCheckSupportedTypes => _additionalCheckSupportedTypes;

        /// <summary>
        /// Returns the same static loader table on every call, keyed by interface type. Each value
        /// needs a DataContextHelperService, the numeric id of the record to fetch, and a
        /// cancellation token, and it produces the record typed as IKeyedEntity.
        /// </summary>
        public System.Collections.Generic.Dictionary<System.Type, Func<DataContextHelperService, long, CancellationToken, Task<IKeyedEntity>>> ClassifJoinSupportedTypes => _classifJoinSupportedTypes;
    }
}

/*
 * Implements a query rights checker that adds no access restriction to queries. Its override of
 * the inner rights-check step returns at once, so a query context passed through it keeps only the
 * filters it already had. The constructor passes the service provider and user straight to
 * BaseQueryRightsChecker and stores nothing of its own. A public static set lists the entity
 * interface types tied to this checker; the shown code never reads that set itself, so matching a
 * type against it happens outside this class.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    /// <summary>
    /// Permissive variant of BaseQueryRightsChecker: only the inner check is overridden, and it is
    /// left empty, so whatever the base class does around that step still runs.
    /// </summary>
    public class PermissiveQueryRightsChecker : BaseQueryRightsChecker
    {
        /// <summary>
        /// Both arguments go to the base constructor unchanged; this class adds no fields, so all
        /// per-user state lives in the base.
        /// </summary>
        public PermissiveQueryRightsChecker(IServiceProvider serviceProvider, User user) 
            : base(serviceProvider, user)
        {

        }

        /// <summary>
        /// Whatever the entity type T, the context is not modified, so no rights condition is added
        /// for the given user and the query returns the same rows it would without a rights check.
        /// </summary>
        protected override void AddRightsCheckInner<T>(QueryContext<T> context)
        {
            // The bare return is the whole body; deleting it would leave the behaviour the same,
            // an empty override.
            return;
        }

        /// <summary>
        /// Hash-based set of entity interface types, so a Contains lookup by Type is cheap. The
        /// field is readonly, but the set itself is mutable and shared by every instance, so an Add
        /// or Remove anywhere changes it for all users of the class. A type listed twice would be
        /// dropped by HashSet.Add without an exception.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>()
        {
            typeof(ISrchRequest),
            typeof(ISrchReqDesc),
            typeof(ISrchGroup),
            typeof(ISrchGroupItem),
            typeof(IMedoDispatcherProt),
            typeof(ISrchView),
            typeof(ISrchViewDesc),
            typeof(IObjTemplate),
            typeof(IProtStreamScan),
            typeof(IProtFileSscan),
            typeof(IAddress),
            typeof(IAddrCategoryCl),
            typeof(IArCategory),
            typeof(IArCitizenValue),
            typeof(IArCls),
            typeof(IArClsControl),
            typeof(IArClsField),
            typeof(IArDescript),
            typeof(IArDocgroup),
            typeof(IArOrganizValue),
            typeof(IArRubricValue),
            typeof(IArValueList),
            typeof(ICabinet),
            typeof(IFolder),
            typeof(ICaCategory),
            typeof(ICalendarCl),
            typeof(ICitizen),
            typeof(ICitizenEmail),
            typeof(ICitizenStatus),
            typeof(ICitstatusCl),
            typeof(IContact),
            typeof(IDeliveryCl),
            typeof(IDeloOwner),
            typeof(IDepReestrType),
            typeof(IDepartment),
            typeof(IDepReplace),
            typeof(IDocgroupCl),
            typeof(IPrjDefaultValue),
            typeof(IDocDefaultValue),
            typeof(IDocTemplates),
            typeof(IDocvidCl),
            typeof(IEdsCategoryCl),
            typeof(IFileTypeCl),
            typeof(IAddressVidCl),
            typeof(IFormatCl),
            typeof(ILinkCl),
            typeof(INomenklCl),
            typeof(INotifyCl),
            typeof(IOrgTypeCl),
            typeof(IOrganizCl),
            typeof(IBankRecvisit),
            typeof(IReestrtypeCl),
            typeof(IRegionCl),
            typeof(IResolutionCategoryCl),
            typeof(IResprjPriorityCl),
            typeof(IResprjStatusCl),
            typeof(IRubricCl),
            typeof(ISecurityCl),
            typeof(ISevChannel),
            typeof(ISevCollision),
            typeof(ISevParticipant),
            typeof(ISevSyncReport),
            typeof(ISevParticipantRule),
            typeof(ISevRule),
            typeof(ISignKindCl),
            typeof(IStatusExecCl),
            typeof(IStatusReplyCl),
            typeof(IVisaTypeCl),
            typeof(IDgFileCategory),
            typeof(IFileCategoryCl),
            typeof(IPrjStageCl),
            typeof(IProtName),
            typeof(ILibLibrary),
            typeof(IDgFileConstraint),
            typeof(IMedoNodeCl),
            typeof(ICbPrintInfo),
            typeof(IReestrNew),
            typeof(ISendPackage),
            typeof(IPackItems),
            typeof(IProlongationReasonCl),
            typeof(IMedoParticipant),
            typeof(IBufReceiptCount),
            typeof(INumcreation),
            typeof(IPrjNumcreation),
            typeof(IDosStatusCl),
            typeof(IDosNumcreation),
            typeof(ISrchCor1FirstView),
            typeof(ISharedDocExecFirstView),
            typeof(ISharedDocSignFirstView),
            typeof(IUserAudit),
            typeof(IUserAuthExternalId),
            typeof(IUserCabinet),
            typeof(IUserCardDocgroup),
            typeof(IUserCertProfile),
            typeof(IUserCertificate),
            typeof(IUserCl),
            typeof(IUserDocgroupAccess),
            typeof(IUserEditOrgType),
            typeof(IUserFilesecur),
            typeof(IUserHistory),
            typeof(IUserOrganiz),
            typeof(IUserParms),
            typeof(IUserRequest),
            typeof(IUserRightDocgroup),
            typeof(IUserTech),
            typeof(IUserView),
            typeof(IUserCard),
            typeof(IUserDep),
            typeof(IUserSecur),
            typeof(ISttextControl),
            typeof(IUserSrchGroup),
            typeof(ISttextList),
            typeof(ISttext),
            typeof(IBrirariaJob),
            typeof(IEvntFeed),
            typeof(IMigSrc),
            typeof(IMipaDigest),
            typeof(IClassifTagView),
            typeof(IClassifItemTag),
            typeof(IClassifTagCl),
            typeof(IReportClaim),
            typeof(IReportResult)
        };
    }
}

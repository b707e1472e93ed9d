/*
 * Registers, for each entity type, the sibling set that a saved entry is ordered against. Each
 * WeightParamsRecord pairs the name of an order field with a selector that takes the helper, the
 * change-tracker entry and a token and returns the other rows under the same owner. Most records
 * also pass a comparer that puts pending entries of one owner in the same group. Flat classifiers
 * read their whole table. Child rows resolve their owner through a reference or by key and read
 * its collection. A few records add an exclusion check, a group trim or an extra filter field, as
 * IRefFile and IDepartment do.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Platform.Storage;
using LinqKit;
using CS = Briraria.Delo.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration
{
  internal partial class WeightLogicTypesDelo : IWeightLogicTypes
  {
    /// <summary>
    /// Maps each entity type to the ways its order is kept. A record names the field that holds the
    /// order. Its selector returns the current entry's siblings under the same owner, leaving out
    /// the current entry. compareProtoWithOwner says whether two entities share that owner. A type
    /// may carry several records, as IDepartment does, and each one orders its own field.
    /// </summary>
    private static readonly Dictionary<System.Type, List<WeightParamsRecord>> _supportedTypes = new Dictionary<System.Type, List<WeightParamsRecord>>()
    {
      { typeof(CS.Model.IBufFolder),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Flat classifiers have no owner and no owner comparer, so the whole table is one
            // ordering. The current row is left out by its key so it is never counted as its own
            // sibling.
            return (await dch.GetTableAsync<CS.Model.IBufFolder>(ct)).Where(p => p.IsnFolder != ((IBufFolder)entry.Entity).IsnFolder);
          })
        }
      },

      { typeof(CS.Model.IDocTemplates),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Templates form one table-wide ordering and are told apart by IsnTemplate. For
            // example, saving template 2 among templates 1, 2 and 3 returns 1 and 3.
            return (await dch.GetTableAsync<CS.Model.IDocTemplates>(ct)).Where(p => p.IsnTemplate != ((IDocTemplates)entry.Entity).IsnTemplate);
          })
        }
      },

      { typeof(CS.Model.IMedoNodeCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // MedoNodeCl rows share one table-wide Weight sequence and are told apart by
            // IsnLclassif, as most flat classifiers below are.
            return (await dch.GetTableAsync<CS.Model.IMedoNodeCl>(ct)).Where(p => p.IsnLclassif != ((IMedoNodeCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.ISevReportEvent),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Report events follow the same flat rule. No comparer is passed, so nothing splits
            // the ordering below the whole table.
            return (await dch.GetTableAsync<CS.Model.ISevReportEvent>(ct)).Where(p => p.IsnLclassif != ((ISevReportEvent)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.ISignKindCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Sign kinds use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.ISignKindCl>(ct)).Where(p => p.IsnLclassif != ((ISignKindCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IProlongationReasonCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Prolongation reasons use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IProlongationReasonCl>(ct)).Where(p => p.IsnLclassif != ((IProlongationReasonCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IStatusExecCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Execution statuses use the flat rule. A status being saved sees every other row of
            // the table as a sibling.
            return (await dch.GetTableAsync<CS.Model.IStatusExecCl>(ct)).Where(p => p.IsnLclassif != ((IStatusExecCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IStatusReplyCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Reply statuses use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IStatusReplyCl>(ct)).Where(p => p.IsnLclassif != ((IStatusReplyCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IVisaTypeCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Visa types use the flat rule, which is the Weight that VisaTypeCl maps.
            return (await dch.GetTableAsync<CS.Model.IVisaTypeCl>(ct)).Where(p => p.IsnLclassif != ((IVisaTypeCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IDosStatusCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Dossier statuses use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IDosStatusCl>(ct)).Where(p => p.IsnLclassif != ((IDosStatusCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IFileTypeCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // File types use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IFileTypeCl>(ct)).Where(p => p.IsnLclassif != ((IFileTypeCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IAddressVidCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Address kinds use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IAddressVidCl>(ct)).Where(p => p.IsnLclassif != ((IAddressVidCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IDocvidCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Document kinds use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IDocvidCl>(ct)).Where(p => p.IsnLclassif != ((IDocvidCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.ISrchGroup),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Search groups are told apart by IsnGroup, their own key, and all groups share one
            // Weight ordering.
            return (await dch.GetTableAsync<CS.Model.ISrchGroup>(ct)).Where(p => p.IsnGroup != ((ISrchGroup)entry.Entity).IsnGroup);
          })
        }
      },

      { typeof(CS.Model.IFileCategoryCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // File categories use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IFileCategoryCl>(ct)).Where(p => p.IsnLclassif != ((IFileCategoryCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IAddrCategoryCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Address categories use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IAddrCategoryCl>(ct)).Where(p => p.IsnLclassif != ((IAddrCategoryCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.ILinkCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Link kinds use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.ILinkCl>(ct)).Where(p => p.IsnLclassif != ((ILinkCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.ISecurityCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // This type is keyed by Securlevel, so siblings are told apart by that field rather
            // than an Isn key.
            return (await dch.GetTableAsync<CS.Model.ISecurityCl>(ct)).Where(p => p.Securlevel != ((ISecurityCl)entry.Entity).Securlevel);
          })
        }
      },

      { typeof(CS.Model.INotifyCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Notification kinds use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.INotifyCl>(ct)).Where(p => p.IsnLclassif != ((INotifyCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IOrgTypeCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Organization types use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IOrgTypeCl>(ct)).Where(p => p.IsnLclassif != ((IOrgTypeCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IReestrtypeCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Registry types use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IReestrtypeCl>(ct)).Where(p => p.IsnLclassif != ((IReestrtypeCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IResprjPriorityCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Project priorities use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IResprjPriorityCl>(ct)).Where(p => p.IsnLclassif != ((IResprjPriorityCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IResprjStatusCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Project statuses use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IResprjStatusCl>(ct)).Where(p => p.IsnLclassif != ((IResprjStatusCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IResolutionCategoryCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Resolution categories use the flat rule keyed by IsnLclassif.
            return (await dch.GetTableAsync<CS.Model.IResolutionCategoryCl>(ct)).Where(p => p.IsnLclassif != ((IResolutionCategoryCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IDeliveryCl),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Delivery kinds use the flat rule keyed by IsnLclassif and are the last flat
            // classifier; the records below all have an owner.
            return (await dch.GetTableAsync<CS.Model.IDeliveryCl>(ct)).Where(p => p.IsnLclassif != ((IDeliveryCl)entry.Entity).IsnLclassif);
          })
        }
      },

      { typeof(CS.Model.IDosDoc),
        new List<WeightParamsRecord>() {
          new WeightParamsRecord("Weight",
          async (dch, entry, ct) => {
            // Every child-row record from here on follows three steps: cast the entry, resolve the
            // owner, and read the owner's collection without the current row.
            var current = (IDosDoc)entry.Entity;
            // The dossier comes through the reference, so a dossier that is tracked but not yet
            // saved is still found. compareProtoWithOwner groups by IsnDossier to match the owner
            // the selector walks.
            var dossier = await dch.GetEntityFromReferenceAsync<IDosDoc, IDossier>(current, p => p.Dossier, ct);
            // Siblings come from the dossier's own DosDocs, so documents of other dossiers never
            // appear, and rows are told apart by IsnDosDoc.
            return (await dch.GetCollectionAsync(dossier, p => p.DosDocs, ct)).Where(p => p.IsnDosDoc != current.IsnDosDoc);
          }, groupingExpression: (obj1, obj2) => ((IDosDoc)obj1).IsnDossier == ((IDosDoc)obj2).IsnDossier)
        }
      },

      { typeof(CS.Model.IDosRubric),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            var current = (IDosRubric)entry.Entity;
            // The order field here is Ordernum, not Weight. The name string must match this type's
            // own field.
            var dossier = await dch.GetEntityFromReferenceAsync<IDosRubric, IDossier>(current, p => p.Dossier, ct);
            // Rubrics are told apart by IsnDosRubric and grouped by IsnDossier. This is the same
            // owner key as IDosDoc, but each type numbers its own field.
            return (await dch.GetCollectionAsync(dossier, p => p.DosRubrics, ct)).Where(p => p.IsnDosRubric != current.IsnDosRubric);
          }, groupingExpression: (obj1, obj2) => ((IDosRubric)obj1).IsnDossier == ((IDosRubric)obj2).IsnDossier)
        }
      },

      { typeof(CS.Model.IReply),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("OrderExec", async (dch, entry, ct) =>
          {
            // The order field is OrderExec, so replies under one resolution are numbered in that
            // field rather than in Weight or Ordernum.
            var current = (IReply)entry.Entity;
            // The owner is the reply's Resolution, and its Replies collection is the sibling set.
            var resolution = await dch.GetEntityFromReferenceAsync<IReply, IResolution>(current, p => p.Resolution, ct);
            // Replies are told apart by IsnReply. Grouping by IsnResolution matches the owner that
            // was walked.
            return (await dch.GetCollectionAsync(resolution, p => p.Replies, ct)).Where(p => p.IsnReply != current.IsnReply);
          }, groupingExpression: (obj1, obj2) => ((IReply)obj1).IsnResolution == ((IReply)obj2).IsnResolution)
        }
      },

      { typeof(CS.Model.IArCategory),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            var current = (IArCategory)entry.Entity;
            // The parent is read through the same type, so the owner of an IArCategory is another
            // IArCategory node.
            var parentNode = await dch.GetEntityFromReferenceAsync<IArCategory, IArCategory>(current, p => p.ParentNode, ct);
            // Siblings are the parent node's ChildNodes. The comparer groups by IsnHighNode, so
            // pending nodes under the same parent fall into one ordering.
            return (await dch.GetCollectionAsync(parentNode, p => p.ChildNodes, ct)).Where(p => p.IsnNode != current.IsnNode);

          }, groupingExpression: (obj1, obj2) => ((IArCategory)obj1).IsnHighNode == ((IArCategory)obj2).IsnHighNode)
        }
      },

      { typeof(CS.Model.IArClsField),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            var current = (IArClsField)entry.Entity;
            // The collection is read with the current entity as parent object and IsnClsObject as both
            // keys. The current row is then dropped by its IsnField.
            return (await dch.GetCollectionAsync<IArClsField>("IsnClsObject", parentKey: "IsnClsObject", parentObj: current, cacheUse: CacheUse.Normal, ct: ct)).Where(p => p.IsnField != current.IsnField);
          }, groupingExpression: (obj1, obj2) => ((IArClsField)obj1).IsnClsObject == ((IArClsField)obj2).IsnClsObject)
        }
      },

      { typeof(CS.Model.IContact),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Contacts are numbered by Ordernum within their organization.
            var current = (IContact)entry.Entity;
            // The organization comes through the contact's OrganizCl reference, and its Contacts
            // collection holds the siblings.
            var organiz = await dch.GetEntityFromReferenceAsync<IContact, IOrganizCl>(current, p => p.OrganizCl,ct);
            // Contacts are told apart by IsnContact. The comparer uses IsnOrganiz, the field that
            // ties a contact to that organization.
            return (await dch.GetCollectionAsync(organiz, p => p.Contacts, ct))
              .Where(p => p.IsnContact != current.IsnContact);
          }, groupingExpression: (obj1, obj2) => ((IContact)obj1).IsnOrganiz == ((IContact)obj2).IsnOrganiz)
        }
      },

      { typeof(CS.Model.IAddress),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            var current = (IAddress)entry.Entity;
            // Stays empty unless KindOwner picks one of the two owner kinds below. Any other kind
            // returns an empty list, so the address has no siblings to order against.
            string parentObjKey = "";
            IKeyedEntity ownerEntity = null;
            // The KindOwner value decides both the owner type to load and the key field name
            // passed on to the collection read.
            if (current.KindOwner == 106) // Организация
            {
              // IsnNode is the organization field named as the parent key in the collection read
              // below, and the one used to load the organization.
              parentObjKey = "IsnNode";
              // An Owner that is already attached and of the expected type is used directly. This
              // avoids a lookup and keeps an owner that exists only in the context. Otherwise the
              // organization is loaded by IsnNode, not by primary key.
              if (current.Owner != null && current.Owner is IOrganizCl)
                ownerEntity = current.Owner;
              else
                ownerEntity = await dch.GetEntityByKeyAsync<IOrganizCl>("IsnNode", current.IsnOwner, ct);
            }
            else if (current.KindOwner == 109) // Гражданин(посетитель)
            {
              parentObjKey = "IsnCitizen";
              // Citizens are loaded by primary key, unlike organizations above.
              if (current.Owner != null && current.Owner is ICitizen)
                ownerEntity = current.Owner;
              else
                ownerEntity = await dch.GetEntityByPrimaryKeyAsync<ICitizen>(current.IsnOwner, ct);
            }
            else
              return new List<IAddress>();

            // KindOwner is passed as an extra filter, so an organization and a citizen that happen
            // to share an IsnOwner never share one ordering. The comparer below checks both fields
            // for the same reason.
            return (await dch.GetCollectionAsync<IAddress>("IsnOwner", "Owner", parentObjKey, ownerEntity, "Addresses", false, ct, CacheUse.Normal, "KindOwner", current.KindOwner))
              .Where(p => p.IsnAddress != current.IsnAddress);

          }, async (dch, entry, ct) =>
          {
            // This second delegate returns true only for an address owned by an organization whose
            // current address list holds no entry with Ordernum 1. It returns false for every
            // other owner kind.
            var current = (IAddress)entry.Entity;
            if (current.KindOwner != 106)
              return false;

            // The owner is resolved the same way as in the selector above, so both delegates see
            // the same organization.
            IOrganizCl owner = null;
            if (current.Owner != null && current.Owner is IOrganizCl)
              owner = (IOrganizCl)current.Owner;
            else
              owner = await dch.GetEntityByKeyAsync<IOrganizCl>("IsnNode", current.IsnOwner, ct);

            var addressList = await dch.GetAddressListAsync(owner, ct); // Получаем уже привязанные (либо созданные) контексте.
            // Only Ordernum 1 counts. An organization whose addresses are numbered 2 and 3 still
            // yields true.
            if (!addressList.Any(p => p.Ordernum == 1)) // Если нет основного адреса, значит создаём первый адрес.
              return true;

            return false;
          }, groupingExpression: (obj1, obj2) => ((IAddress)obj1).IsnOwner == ((IAddress)obj2).IsnOwner && ((IAddress)obj1).KindOwner == ((IAddress)obj2).KindOwner)
        }
      },

      { typeof(CS.Model.IDocgroupCl),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            var current = (IDocgroupCl)entry.Entity;
            // The owner is the parent group, and its ChildNodes are the candidate siblings.
            var parentNode = await dch.GetEntityFromReferenceAsync<IDocgroupCl, IDocgroupCl>(current, p => p.ParentNode,ct);
            // Due is used as the identity for these tree classifiers. Every sibling whose Due
            // equals the current one is left out.
            return (await dch.GetCollectionAsync(parentNode, p => p.ChildNodes, ct))
              .Where(p => p.Due != current.Due);

          }, groupingExpression: (obj1, obj2) => ((IDocgroupCl)obj1).IsnHighNode == ((IDocgroupCl)obj2).IsnHighNode)
        }
      },

      { typeof(CS.Model.IRubricCl),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Rubrics follow the same tree pattern as document groups: the owner is ParentNode,
            // the siblings are its ChildNodes, rows are told apart by Due and grouped by
            // IsnHighNode.
            var current = (IRubricCl)entry.Entity;
            var parentNode = await dch.GetEntityFromReferenceAsync<IRubricCl, IRubricCl>(current, p => p.ParentNode,ct);
            // For example, under a parent whose children have Due A, B and C, saving B returns A
            // and C.
            return (await dch.GetCollectionAsync(parentNode, p => p.ChildNodes, ct))
              .Where(p => p.Due != current.Due);

          }, groupingExpression: (obj1, obj2) => ((IRubricCl)obj1).IsnHighNode == ((IRubricCl)obj2).IsnHighNode)
        }
      },

      { typeof(CS.Model.IRegionCl),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Regions follow the same tree pattern as rubrics.
            var current = (IRegionCl)entry.Entity;
            var parentNode = await dch.GetEntityFromReferenceAsync<IRegionCl, IRegionCl>(current, p => p.ParentNode,ct);
            // A pending region with the same IsnHighNode as the current one falls into its
            // ordering through the comparer.
            return (await dch.GetCollectionAsync(parentNode, p => p.ChildNodes, ct))
              .Where(p => p.Due != current.Due);

          }, groupingExpression: (obj1, obj2) => ((IRegionCl)obj1).IsnHighNode == ((IRegionCl)obj2).IsnHighNode)
        }
      },

      { typeof(CS.Model.ICitstatusCl),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Citizen statuses follow the same tree pattern, keyed by Due.
            var current = (ICitstatusCl)entry.Entity;
            var parentNode = await dch.GetEntityFromReferenceAsync<ICitstatusCl, ICitstatusCl>(current, p => p.ParentNode,ct);
            return (await dch.GetCollectionAsync(parentNode, p => p.ChildNodes, ct))
              .Where(p => p.Due != current.Due);

          }, groupingExpression: (obj1, obj2) => ((ICitstatusCl)obj1).IsnHighNode == ((ICitstatusCl)obj2).IsnHighNode)
        }
      },

      { typeof(CS.Model.IOrganizCl),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Organizations follow the same tree pattern. Their Weight is separate from the
            // Ordernum of their contacts and addresses.
            var current = (IOrganizCl)entry.Entity;
            var parentNode = await dch.GetEntityFromReferenceAsync<IOrganizCl, IOrganizCl>(current, p => p.ParentNode,ct);
            // Siblings are the ChildNodes of the parent organization, without the row whose Due
            // matches.
            return (await dch.GetCollectionAsync(parentNode, p => p.ChildNodes, ct))
              .Where(p => p.Due != current.Due);

          }, groupingExpression: (obj1, obj2) => ((IOrganizCl)obj1).IsnHighNode == ((IOrganizCl)obj2).IsnHighNode)
        }
      },

      { typeof(CS.Model.ISrchCategory),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Search categories are a tree as well.
            var current = (ISrchCategory)entry.Entity;
            var parentNode = await dch.GetEntityFromReferenceAsync<ISrchCategory, ISrchCategory>(current, p => p.ParentNode,ct);
            // Search categories are told apart by IsnNode rather than Due, unlike the Due-based
            // tree classifiers above.
            return (await dch.GetCollectionAsync(parentNode, p => p.ChildNodes, ct))
              .Where(p => p.IsnNode != current.IsnNode);

          }, groupingExpression: (obj1, obj2) => ((ISrchCategory)obj1).IsnHighNode == ((ISrchCategory)obj2).IsnHighNode)
        }
      },

      { typeof(CS.Model.ISrchViewDesc),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // View columns are numbered by Ordernum within one search view.
            var current = (ISrchViewDesc)entry.Entity;
            // The owner is the SrchView reference, and its SrchViewDescs collection is the sibling
            // set.
            var srchView = await dch.GetEntityFromReferenceAsync<ISrchViewDesc, ISrchView>(current, p => p.SrchView, ct);
            // Columns are told apart by IsnViewDesc and grouped by IsnView.
            return (await dch.GetCollectionAsync(srchView, p => p.SrchViewDescs, ct))
              .Where(p => p.IsnViewDesc != current.IsnViewDesc);
          }, groupingExpression: (obj1, obj2) => ((ISrchViewDesc)obj1).IsnView == ((ISrchViewDesc)obj2).IsnView)
        }
      },

      { typeof(CS.Model.ISrchGroupItem),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Items of a search group are ordered by Weight within their group.
            var current = (ISrchGroupItem)entry.Entity;
            var srchGroup = await dch.GetEntityFromReferenceAsync<ISrchGroupItem, ISrchGroup>(current, p => p.SrchGroup, ct);
            // Items are told apart by IsnRequest, the request they point to, so two items of one
            // group with the same request both drop out.
            return (await dch.GetCollectionAsync(srchGroup, p => p.SrchGroupItems, ct))
              .Where(p => p.IsnRequest != current.IsnRequest);
          }, groupingExpression: (obj1, obj2) => ((ISrchGroupItem)obj1).IsnGroup == ((ISrchGroupItem)obj2).IsnGroup)
        }
      },

      { typeof(CS.Model.ISttext),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Standard texts are ordered by Weight inside their text list.
            var current = (ISttext)entry.Entity;
            var sttextList = await dch.GetEntityFromReferenceAsync<ISttext, ISttextList>(current, p => p.SttextList, ct);
            // Texts are told apart by IsnSttext and grouped by IsnSttextList.
            return (await dch.GetCollectionAsync(sttextList, p => p.Sttexts, ct))
              .Where(p => p.IsnSttext != current.IsnSttext);
          }, groupingExpression: (obj1, obj2) => ((ISttext)obj1).IsnSttextList == ((ISttext)obj2).IsnSttextList)
        }
      },

      { typeof(CS.Model.ISttextList),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Text lists belong to a user, so each user's lists carry their own Weight sequence.
            var current = (ISttextList)entry.Entity;
            var userCl = await dch.GetEntityFromReferenceAsync<ISttextList, IUserCl>(current, p => p.UserCl, ct);
            // Lists are told apart by IsnSttextList and grouped by IsnUser.
            return (await dch.GetCollectionAsync(userCl, p => p.SttextLists, ct))
              .Where(p => p.IsnSttextList != current.IsnSttextList);
          }, groupingExpression: (obj1, obj2) => ((ISttextList)obj1).IsnUser == ((ISttextList)obj2).IsnUser)
        }
      },

      { typeof(CS.Model.IPrjExec),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Project executors are numbered by Ordernum per project. The passport builder reads
            // this number when it picks the first executor who is not an author.
            var current = (IPrjExec)entry.Entity;
            var prjRc = await dch.GetEntityFromReferenceAsync<IPrjExec, IPrjRc>(current, p => p.PrjRc, ct);
            // Executors are told apart by IsnPrjExec and grouped by IsnPrj.
            return (await dch.GetCollectionAsync(prjRc, p => p.PrjExecs, ct)).Where(p => p.IsnPrjExec != current.IsnPrjExec);
          }, groupingExpression: (obj1, obj2) => ((IPrjExec)obj1).IsnPrj == ((IPrjExec)obj2).IsnPrj)
        }
      },

      { typeof(CS.Model.IPrjRefRubric),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Project rubrics are numbered by Ordernum.
            var current = (IPrjRefRubric)entry.Entity;
            var prjRc = await dch.GetEntityFromReferenceAsync<IPrjRefRubric, IPrjRc>(current, p => p.PrjRc, ct);
            // The selector walks the project's PrjRefRubrics, while the comparer groups by
            // IsnRefPrj.
            return (await dch.GetCollectionAsync(prjRc, p => p.PrjRefRubrics, ct)).Where(p => p.IsnPrjRefRubric != current.IsnPrjRefRubric);
          }, groupingExpression: (obj1, obj2) => ((IPrjRefRubric)obj1).IsnRefPrj == ((IPrjRefRubric)obj2).IsnRefPrj)
        }
      },

      { typeof(CS.Model.IPrjRefSend),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Project addressees are numbered by Ordernum, the order in which the passport builder
            // lists them and picks the salutation.
            var current = (IPrjRefSend)entry.Entity;
            var prjRc = await dch.GetEntityFromReferenceAsync<IPrjRefSend, IPrjRc>(current, p => p.PrjRc, ct);
            // Project addressees are told apart by IsnPrjRefSend and grouped by IsnRefDoc.
            return (await dch.GetCollectionAsync(prjRc, p => p.PrjRefSends, ct)).Where(p => p.IsnPrjRefSend != current.IsnPrjRefSend);
          }, groupingExpression: (obj1, obj2) => ((IPrjRefSend)obj1).IsnRefDoc == ((IPrjRefSend)obj2).IsnRefDoc)
        }
      },

      { typeof(CS.Model.IPrjVisaSign),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Project visa rows are ordered by Weight, not Ordernum, unlike card signers.
            var current = (IPrjVisaSign)entry.Entity;
            var prjRc = await dch.GetEntityFromReferenceAsync<IPrjVisaSign, IPrjRc>(current, p => p.PrjRc, ct);
            // Visa rows are told apart by IsnPrjVisaSign and grouped by IsnPrj.
            return (await dch.GetCollectionAsync(prjRc, p => p.PrjVisaSigns, ct)).Where(p => p.IsnPrjVisaSign != current.IsnPrjVisaSign);
          }, groupingExpression: (obj1, obj2) => ((IPrjVisaSign)obj1).IsnPrj == ((IPrjVisaSign)obj2).IsnPrj)
        }
      },

      { typeof(CS.Model.IRefRubric),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Card rubrics are numbered by Ordernum within the card.
            var current = (IRefRubric)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IRefRubric, IDocRc>(current, p => p.DocRc, ct);
            // Card rubrics are told apart by IsnRefRubric and grouped by IsnRefDoc.
            return (await dch.GetCollectionAsync(docRc, p => p.RefRubrics, ct)).Where(p => p.IsnRefRubric != current.IsnRefRubric);
          }, groupingExpression: (obj1, obj2) => ((IRefRubric)obj1).IsnRefDoc == ((IRefRubric)obj2).IsnRefDoc)
        }
      },

      { typeof(CS.Model.IRefSend),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Card addressees are numbered by Ordernum, which the passport builder sorts by when
            // it lists addressees and picks the salutation.
            var current = (IRefSend)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IRefSend, IDocRc>(current, p => p.DocRc, ct);
            // Card addressees are told apart by IsnRefSend and grouped by IsnRefDoc.
            return (await dch.GetCollectionAsync(docRc, p => p.RefSends, ct)).Where(p => p.IsnRefSend != current.IsnRefSend);
          }, groupingExpression: (obj1, obj2) => ((IRefSend)obj1).IsnRefDoc == ((IRefSend)obj2).IsnRefDoc)
        }
      },

      { typeof(CS.Model.IAcquaintance),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Acquaintance rows are numbered per card.
            var current = (IAcquaintance)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IAcquaintance, IDocRc>(current, p => p.DocRc, ct);
            // Acquaintance rows are told apart by IsnAcquaintance and grouped by IsnDoc.
            return (await dch.GetCollectionAsync(docRc, p => p.Acquaintances, ct)).Where(p => p.IsnAcquaintance != current.IsnAcquaintance);
          }, groupingExpression: (obj1, obj2) => ((IAcquaintance)obj1).IsnDoc == ((IAcquaintance)obj2).IsnDoc)
        }
      },

      { typeof(CS.Model.IRefCorresp),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            var current = (IRefCorresp)entry.Entity;
            // The string arguments pass the child field IsnDocInp, the DocRc navigation, the
            // card's IsnDoc and the RefCorresps collection, followed by the CorrespKind filter.
            var docRc = await dch.GetEntityFromReferenceAsync<IRefCorresp, IDocRc>(current, p => p.DocRc, ct);
            // CorrespKind is passed as an extra filter, so each kind of correspondent on a
            // document keeps its own sequence. The comparer pairs IsnDocInp with CorrespKind to
            // match.
            return (await dch.GetCollectionAsync<IRefCorresp>("IsnDocInp", "DocRc", "IsnDoc",
              docRc, "RefCorresps", false, ct, CacheUse.Normal, "CorrespKind", current.CorrespKind)).Where(p => p.IsnRefCorresp != current.IsnRefCorresp);
          },
          groupingExpression: (obj1, obj2) => ((IRefCorresp) obj1).IsnDocInp == ((IRefCorresp) obj2).IsnDocInp && ((IRefCorresp) obj1).CorrespKind == ((IRefCorresp) obj2).CorrespKind)
        }
      },

      { typeof(CS.Model.IRefVisa),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Visa rows of a card are numbered by Ordernum.
            var current = (IRefVisa)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IRefVisa, IDocRc>(current, p => p.DocRc, ct);
            // Visa rows are told apart by IsnRefVisa and grouped by IsnDocOut.
            return (await dch.GetCollectionAsync(docRc, p => p.RefVisas, ct)).Where(p => p.IsnRefVisa != current.IsnRefVisa);
          }, groupingExpression: (obj1, obj2) => ((IRefVisa)obj1).IsnDocOut == ((IRefVisa)obj2).IsnDocOut)
        }
      },

      { typeof(CS.Model.IRefSoisp),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // These card rows are numbered by Ordernum.
            var current = (IRefSoisp)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IRefSoisp, IDocRc>(current, p => p.DocRc, ct);
            // They are told apart by IsnRefSoisp and, like visa rows, grouped by IsnDocOut.
            return (await dch.GetCollectionAsync(docRc, p => p.RefSoisps, ct)).Where(p => p.IsnRefSoisp != current.IsnRefSoisp);
          }, groupingExpression: (obj1, obj2) => ((IRefSoisp)obj1).IsnDocOut == ((IRefSoisp)obj2).IsnDocOut)
        }
      },

      { typeof(CS.Model.IRefLetter),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Letter rows are numbered per card.
            var current = (IRefLetter)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IRefLetter, IDocRc>(current, p => p.DocRc, ct);
            // Letter rows are told apart by IsnRefLetter and grouped by IsnDocInp.
            return (await dch.GetCollectionAsync(docRc, p => p.RefLetters, ct)).Where(p => p.IsnRefLetter != current.IsnRefLetter);
          }, groupingExpression: (obj1, obj2) => ((IRefLetter)obj1).IsnDocInp == ((IRefLetter)obj2).IsnDocInp)
        }
      },

      { typeof(CS.Model.IDocSign),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Card signers are numbered by Ordernum.
            var current = (IDocSign)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IDocSign, IDocRc>(current, p => p.DocRc, ct);
            // Signers are told apart by IsnDocSign and grouped by IsnDoc.
            return (await dch.GetCollectionAsync(docRc, p => p.DocSigns, ct)).Where(p => p.IsnDocSign != current.IsnDocSign);
          }, groupingExpression: (obj1, obj2) => ((IDocSign)obj1).IsnDoc == ((IDocSign)obj2).IsnDoc)
        }
      },

      { typeof(CS.Model.IDocExe),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Card executors are numbered by Ordernum. The passport builder takes the executor
            // with the lowest number, so this numbering decides who is shown.
            var current = (IDocExe)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IDocExe, IDocRc>(current, p => p.DocRc, ct);
            // Executors are told apart by IsnDocExe and grouped by IsnDoc.
            return (await dch.GetCollectionAsync(docRc, p => p.DocExes, ct)).Where(p => p.IsnDocExe != current.IsnDocExe);
          }, groupingExpression: (obj1, obj2) => ((IDocExe)obj1).IsnDoc == ((IDocExe)obj2).IsnDoc)
        }
      },

      { typeof(CS.Model.IDocWho),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // DocWho rows are numbered by Ordernum.
            var current = (IDocWho)entry.Entity;
            var docRc = await dch.GetEntityFromReferenceAsync<IDocWho, IDocRc>(current, p => p.DocRc, ct);
            // DocWho rows are told apart by IsnDocWho and grouped by IsnDoc.
            return (await dch.GetCollectionAsync(docRc, p => p.DocWho, ct)).Where(p => p.IsnDocWho != current.IsnDocWho);
          }, groupingExpression: (obj1, obj2) => ((IDocWho)obj1).IsnDoc == ((IDocWho)obj2).IsnDoc)
        }
      },

      { typeof(CS.Model.INtfyUserEmail),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Notification emails carry a Weight per user and are grouped by IsnUser.
            var current = (INtfyUserEmail)entry.Entity;
            var userCl = await dch.GetEntityFromReferenceAsync<INtfyUserEmail, IUserCl>(current, p => p.UserCl, ct);
            // Email is the identity here. Any other entry with the same Email as the current one
            // is left out along with it.
            return (await dch.GetCollectionAsync(userCl, p => p.NtfyUserEmails, ct))
              .Where(p => p.Email != current.Email);
          }, groupingExpression: (obj1, obj2) => ((INtfyUserEmail)obj1).IsnUser == ((INtfyUserEmail)obj2).IsnUser)
        }
      },

      { typeof(CS.Model.IListItems),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // List items carry a Weight inside their user list.
            var listItem = (IListItems)entry.Entity;
            // The owner is the item's UserLists, and the comparer groups by IsnList, which is that
            // list's key.
            var userList = await dch.GetEntityFromReferenceAsync<IListItems, IUserLists>(listItem, p => p.UserLists, ct );
            // RefIsn is the identity within a user list. Entries sharing it with the current item
            // are left out.
            return (await dch.GetCollectionAsync(userList, p => p.ListItems, ct)).Where(p => p.RefIsn != listItem.RefIsn);
          }, groupingExpression: (obj1, obj2) => ((IListItems)obj1).IsnList == ((IListItems)obj2).IsnList )
        }
      },

      { typeof(CS.Model.IRefLink),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            var refLink = (IRefLink)entry.Entity;
            // parentObjKey names the owner's key field, IsnPrj or IsnDoc, for the collection read
            // below.
            string parentObjKey = "";
            IKeyedEntity ownerObj = null;
            // KindDoc 7 takes the IPrjRc branch, keyed by IsnPrj. Kinds that DocPrjHelper accepts
            // take the IDocRc branch. Every other kind gets an empty list and so no siblings.
            if (refLink.KindDoc == 7)
            {
              parentObjKey = "IsnPrj";
              // An attached Owner of the matching type is used directly; otherwise the project is
              // loaded with IsnRefDoc as its primary key.
              if (refLink.Owner != null && refLink.Owner is IPrjRc)
                ownerObj =  refLink.Owner;
              else
                ownerObj = await dch.GetEntityByPrimaryKeyAsync<IPrjRc>(refLink.IsnRefDoc, ct);
            }
            else if (DocPrjHelper.IsDocRcKindDoc(refLink.KindDoc))
            {
              // DocPrjHelper.IsDocRcKindDoc decides which kinds are read as cards, with IsnDoc as
              // the parent key.
              parentObjKey = "IsnDoc";
              if (refLink.Owner != null && refLink.Owner is IDocRc)
                ownerObj =  refLink.Owner;
              else
                ownerObj = await dch.GetEntityByPrimaryKeyAsync<IDocRc>(refLink.IsnRefDoc, ct);
            }
            else
              return new List<IKeyedEntity>();

            // KindDoc goes into the filter so that a project and a document with the same
            // IsnRefDoc are ordered apart. The comparer checks IsnRefDoc and KindDoc together for
            // the same reason.
            return (await dch.GetCollectionAsync<IRefLink>("IsnRefDoc", "Owner", parentObjKey,
              ownerObj, "RefLinks", false, ct, CacheUse.Normal, "KindDoc", refLink.KindDoc))
              .Where(p => p.IsnRefLink != refLink.IsnRefLink);
          }, groupingExpression: (obj1, obj2) => 
            ((IRefLink)obj1).IsnRefDoc == ((IRefLink)obj2).IsnRefDoc 
            && ((IRefLink)obj1).KindDoc == ((IRefLink)obj2).KindDoc)
        }
      },

      { typeof(CS.Model.IRefFile),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Files are numbered by Ordernum within one owner of one KindDoc.
            var refFile = (IRefFile)entry.Entity;
            string parentObjKey = "";
            // ownerObj is set on every branch that continues, either from MainOwner or from a load
            // by IsnRefDoc.
            IKeyedEntity ownerObj = null;
            // Each KindDoc value chooses the owner type and parent key used for the lookup. An
            // attached MainOwner of the matching type is preferred over a load by IsnRefDoc. A
            // kind with no branch returns an empty list.
            if (refFile.KindDoc == 7)
            {
              parentObjKey = "IsnPrj";
              if (refFile.MainOwner != null && refFile.MainOwner is IPrjRc)
                ownerObj =  refFile.MainOwner;
              else
                ownerObj = await dch.GetEntityByPrimaryKeyAsync<IPrjRc>(refFile.IsnRefDoc, ct);
            }
            else if (DocPrjHelper.IsDocRcKindDoc(refFile.KindDoc))
            {
              parentObjKey = "IsnDoc";
              if (refFile.MainOwner != null && refFile.MainOwner is IDocRc)
                ownerObj = refFile.MainOwner;
              else
                ownerObj = await dch.GetEntityByPrimaryKeyAsync<IDocRc>(refFile.IsnRefDoc, ct);
            }
            else if (refFile.KindDoc == 4)
            {
              // KindDoc 4 reads the owner as an IResolution, with IsnResolution as the parent key.
              parentObjKey = "IsnResolution";
              if (refFile.MainOwner != null && refFile.MainOwner is IResolution)
                ownerObj = refFile.MainOwner;
              else
                ownerObj = await dch.GetEntityByPrimaryKeyAsync<IResolution>(refFile.IsnRefDoc, ct);
            }
            else if (refFile.KindDoc == 701)
            {
              // KindDoc 701 reads the owner as an ITempRc, with IsnTempRc as the parent key.
              parentObjKey = "IsnTempRc";
              if (refFile.MainOwner != null && refFile.MainOwner is ITempRc)
                ownerObj = refFile.MainOwner;
              else
                ownerObj = await dch.GetEntityByPrimaryKeyAsync<ITempRc>(refFile.IsnRefDoc, ct);
            }
            else if (refFile.KindDoc == 587)
            {
              // KindDoc 587 reads the owner as an IUserAudit, with IsnEvent as the parent key.
              parentObjKey = "IsnEvent";
              if (refFile.MainOwner != null && refFile.MainOwner is IUserAudit)
                ownerObj = refFile.MainOwner;
              else
                ownerObj = await dch.GetEntityByPrimaryKeyAsync<IUserAudit>(refFile.IsnRefDoc, ct);
            }
            else if (refFile.KindDoc == 702)
            {
              // KindDoc 702 reads the owner as an IBufMessage, with IsnMessage as the parent key.
              parentObjKey = "IsnMessage";
              if (refFile.MainOwner != null && refFile.MainOwner is IBufMessage)
                ownerObj = refFile.MainOwner;
              else
                ownerObj = await dch.GetEntityByPrimaryKeyAsync<IBufMessage>(refFile.IsnRefDoc, ct);
            }
            else
              return new List<IKeyedEntity>();

            // Siblings are left out by IsnRefFileBatch, not IsnRefFile, so every file in the
            // current batch drops out, not only the current row.
            return (await dch.GetMainRefFileListAsync( ownerObj, parentObjKey, (long)refFile.KindDoc, ct))
              .Where(p => p.IsnRefFileBatch != refFile.IsnRefFileBatch);
          }, groupingExpression: (obj1, obj2) => ((IRefFile)obj1).IsnRefDoc == ((IRefFile)obj2).IsnRefDoc
                 && ((IRefFile)obj1).KindDoc == ((IRefFile)obj2).KindDoc,
          excludeCondition: (dataContext, entry) =>
          {
            var contextRefFile = (IRefFile) entry.Entity;
            // The condition returns true for any RefFileType outside 1 to 10. For types in that
            // range, it returns true only when the change tracker holds a later entry of the same
            // batch.
            if (contextRefFile.RefFileType < 1 || contextRefFile.RefFileType > 10)
              return true;

            // Only Added or Modified entries count. A later entry means one whose IsnRefFile is
            // greater. For example, with IsnRefFile 5 and 8 in one batch both added, the condition
            // is true for 5 and false for 8.
            var refFilesInContext = dataContext.ChangeTracker.Entries()
              .Where(p => p.Entity is IRefFile
                          && ((IRefFile) p.Entity).IsnRefFile > contextRefFile.IsnRefFile
                          && ((IRefFile) p.Entity).IsnRefFileBatch == contextRefFile.IsnRefFileBatch
                          && (p.State == Microsoft.EntityFrameworkCore.EntityState.Added
                              || p.State == Microsoft.EntityFrameworkCore.EntityState.Modified));

            if (refFilesInContext.Any())
              return true;

            // Together with whenGroupsFormed, this leaves one entry per batch: the pending entry
            // with the highest IsnRefFile.
            return false;
          },
          whenGroupsFormed: (dataContext, group) =>
          {
            // Leave only one
            for (int i = group.Count - 1; i >= 0; i--)
            {
              // The loop runs backwards so that RemoveAt does not shift items still to be checked.
              // Per batch, only the entry with the highest IsnRefFile survives. For example, 3, 7
              // and 9 in one batch leave only 9.
              var item = (IRefFile) group[i].Entity;
              if (group.Any(p =>
                ((IRefFile) p.Entity).IsnRefFile > item.IsnRefFile
                && ((IRefFile) p.Entity).IsnRefFileBatch == item.IsnRefFileBatch))
              {
                // Entries of other batches in the same group are untouched, so a group that holds
                // two batches keeps one entry of each.
                group.RemoveAt(i);
              }
            }

            // The same list object is returned after being trimmed in place.
            return group;
          })
        }
      },

      { typeof(CS.Model.ISendPackage),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("OrderNum", async (dch, entry, ct) =>
          {
            // Packages are numbered in OrderNum, spelled with a capital N to match ISendPackage,
            // within one registry.
            var current = (ISendPackage)entry.Entity;
            // The owner is the package's ReestrNew, and its SendPackages collection is the sibling
            // set, grouped by IsnReestr.
            var reestrNew = await dch.GetEntityFromReferenceAsync<ISendPackage, IReestrNew>(current, p => p.ReestrNew, ct );
            // The filter casts entry.Entity again. That is the same object as current.
            return  (await dch.GetCollectionAsync(reestrNew, p => p.SendPackages, ct)).Where(p => p.IsnPackage != ((ISendPackage)entry.Entity).IsnPackage);
          }, groupingExpression:(obj1, obj2) => ((ISendPackage)obj1).IsnReestr == ((ISendPackage)obj2).IsnReestr)
        }
      },

      { typeof(CS.Model.IPackItems),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("OrderNum", async (dch, entry, ct) =>
          {
            // Package items are numbered in OrderNum within their package.
            var current = (IPackItems)entry.Entity;
            var sendPackage = await dch.GetEntityFromReferenceAsync<IPackItems, ISendPackage>(current, p => p.SendPackage, ct );
            // Items are told apart by IsnPackitem and grouped by IsnPackage.
            return  (await dch.GetCollectionAsync(sendPackage, p => p.PackItems, ct)).Where(p => p.IsnPackitem != ((IPackItems)entry.Entity).IsnPackitem);
          }, groupingExpression:(obj1, obj2) => ((IPackItems)obj1).IsnPackage == ((IPackItems)obj2).IsnPackage)
        }
      },

      { typeof(CS.Model.ICitizenEmail),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Ordernum", async (dch, entry, ct) =>
          {
            // Citizen emails are numbered by Ordernum per citizen.
            var current = (ICitizenEmail)entry.Entity;
            var citizen = await dch.GetEntityFromReferenceAsync<ICitizenEmail, ICitizen>(current, p => p.Citizen, ct );
            // Emails are told apart by IsnCitizenEmail and grouped by IsnCitizen.
            return  (await dch.GetCollectionAsync(citizen, p => p.CitizenEmails, ct))
              .Where(ce => ce.IsnCitizenEmail != ((ICitizenEmail)entry.Entity).IsnCitizenEmail);
          }, groupingExpression:(obj1, obj2) => ((ICitizenEmail)obj1).IsnCitizen == ((ICitizenEmail)obj2).IsnCitizen)
        }
      },

      { typeof(CS.Model.IUserOrganiz),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // Rows are told apart by Due, because within one user and FuncNum only Due differs
            // under the (IsnLclassif, FuncNum, Due) key of UserOrganiz.
            var current = (IUserOrganiz)entry.Entity;
            var userCl = await dch.GetEntityFromReferenceAsync<IUserOrganiz, IUserCl>(current, p => p.UserCl, ct );

            // FuncNum is an extra filter, so each function number under one user has its own
            // ordering. The comparer pairs IsnLclassif with FuncNum to match.
            return (await dch.GetCollectionAsync<IUserOrganiz>("IsnLclassif", "UserCl", "IsnLclassif",
              userCl, "UserOrganizs", false, ct, CacheUse.Normal, "FuncNum", current.FuncNum))
              .Where(p => p.Due != current.Due);

          }, groupingExpression: (obj1, obj2) => ((IUserOrganiz)obj1).IsnLclassif == ((IUserOrganiz)obj2).IsnLclassif
                                                && ((IUserOrganiz)obj1).FuncNum == ((IUserOrganiz)obj2).FuncNum)
        }
      },

      { typeof(CS.Model.IUserDep),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // User departments follow the IUserOrganiz record: each pair of user and FuncNum keeps
            // its own Weight, and rows are told apart by Due.
            var current = (IUserDep)entry.Entity;
            var userCl = await dch.GetEntityFromReferenceAsync<IUserDep, IUserCl>(current, p => p.UserCl, ct );

            // The UserDeps collection of the user is read with FuncNum as the extra filter, so
            // rows under other function numbers never appear.
            return (await dch.GetCollectionAsync<IUserDep>("IsnLclassif", "UserCl", "IsnLclassif",
              userCl, "UserDeps", false, ct, CacheUse.Normal, "FuncNum", current.FuncNum))
              .Where(p => p.Due != current.Due);

          }, groupingExpression: (obj1, obj2) => ((IUserDep)obj1).IsnLclassif == ((IUserDep)obj2).IsnLclassif
                                                && ((IUserDep)obj1).FuncNum == ((IUserDep)obj2).FuncNum)
        }
      },

      { typeof(CS.Model.IDepartment),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("Weight", async (dch, entry, ct) =>
          {
            // The first IDepartment record orders Weight among the children of one parent, told
            // apart by Due and grouped by IsnHighNode.
            var department = (IDepartment)entry.Entity;
            var parentNode = await dch.GetEntityFromReferenceAsync<IDepartment, IDepartment>(department, p => p.ParentNode,ct);
            // deps is a deferred Where. It is enumerated here for EnsureTracked and again by
            // whoever consumes the result.
            var deps = (await dch.GetCollectionAsync(parentNode, p => p.ChildNodes, ct))
              .Where(p => p.Due != department.Due);
            foreach (var dep in deps) // fixing loops in child nodes
            {
              dch.DataContext.EnsureTracked(dep);
            }
            return deps;

          }, groupingExpression: (obj1, obj2) => ((IDepartment)obj1).IsnHighNode == ((IDepartment)obj2).IsnHighNode),
        new WeightParamsRecord("OrderNum", async (dch, entry, ct) =>
        {
          var department = (IDepartment)entry.Entity;
          // The second IDepartment record orders OrderNum among departments that share IsnCabinet.
          // The department itself is the parent object, so no owner is loaded.
          var deps = (await dch.GetCollectionAsync<IDepartment>("IsnCabinet", parentKey: "IsnCabinet", parentObj: department, ct: ct)).Where(p => p.Due != department.Due);
          // As in the first record, every cabinet sibling is passed to EnsureTracked before the
          // query is returned.
          foreach (var dep in deps) // fixing loops in child nodes
          {
            dch.DataContext.EnsureTracked(dep);
          }
          return deps;
        }, groupingExpression: (obj1, obj2) => ((IDepartment)obj1).IsnCabinet == ((IDepartment)obj2).IsnCabinet,
            excludeCondition: (dataContext, entry) =>
            {
              // The condition returns true when IsnCabinet is null or 0. In that case the
              // department has no cabinet for the OrderNum grouping.
              if (((IDepartment)entry.Entity).IsnCabinet == null || ((IDepartment)entry.Entity).IsnCabinet == 0)
                return true;

              // A department with a non-zero IsnCabinet joins the OrderNum ordering. For example,
              // IsnCabinet 12 groups it with every department whose IsnCabinet is 12.
              return false;
            })
        }
      },

      { typeof(CS.Model.IClassifTagCl),
        new List<WeightParamsRecord>()
        {
          new WeightParamsRecord("OrderNum",
            groupingExpression: (obj1, obj2) => ((IClassifTagCl) obj1).ClassifId == ((IClassifTagCl) obj2).ClassifId,
            extractor: async (dch, entry, ct) =>
            {
              // The comparer above puts two pending tags with equal ClassifId into one ordering,
              // matching the ClassifId query below.
              var tagCl = (IClassifTagCl) entry.Entity;
              // Siblings are queried straight by the ClassifId value, with no owner entity loaded.
              // The named arguments put the selector after the comparer, unlike the other records.
              return (await dch.GetCollectionAsync<IClassifTagCl>("ClassifId", tagCl.ClassifId, false, ct,
                  CacheUse.Normal))
                .Where(p => p.IsnClassifTag != tagCl.IsnClassifTag);
            })
        }
      },
    };
  }
}

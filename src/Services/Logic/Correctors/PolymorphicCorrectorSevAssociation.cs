/*
 * Keeps SEV association records pointing at the entity that owns them. A static table maps an
 * entity's main data-context interface to one or more accessors. Each accessor names the property
 * holding the association, the object name to stamp on it, and a delegate that builds the object
 * id from a key column. FixPolymorphicKindAsync handles owners whose own entry or whose
 * association's entry reports a change, and writes both ObjectName and ObjectId.
 * FixPolymorphicKeyAsync rewrites only ObjectId, and only for entries passing IsAddOrUpdate. Both
 * go through FixSevAssociation and GetObjectId, which leaves ObjectId untouched when no usable key
 * is found.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;

using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Correctors
{
    /// <summary>
    /// Корректировка объекта доступа
    /// </summary>
    public class PolymorphicCorrectorSevAssociation : IPolymorphicCorrector
    {
        /// <summary>
        /// Object Access
        /// </summary>
        private class SevAccessor
        {
            /// <summary>
            /// Delegate for getting ObjectId
            /// </summary>
            public Func<IKeyedEntity, String> GetObjectId { get; }
            /// <summary>
            /// Имя объекта
            /// </summary>
            public String ObjectName { get; }
            /// <summary>
            /// Property name for Sev Association
            /// </summary>
            public String SevPropertyName { get; }

            /// <summary>
            /// Object Access
            /// </summary>
            public SevAccessor(Func<IKeyedEntity, String> getObjectId, String objectName, String sevPropertyName = "SevAssociation")
            {
                // FixSevAssociation calls the delegate with the owning entity. Only the IPrjRc and
                // IRefFile rows pass a property name other than the default SevAssociation, which
                // lets one entity carry a second association.
                GetObjectId = getObjectId;
                ObjectName = objectName;
                SevPropertyName = sevPropertyName;
            }
        }

        /// <summary>
        /// Keys are compared with the result of GetDataContextMainInterface, so an entity whose
        /// main interface is missing here is skipped by both corrector methods. IRefFile has two
        /// accessors that read the same IsnRefFile column but fill different properties and stamp
        /// different object names. The collection initializer calls Add for each key, so a repeated
        /// key would throw when the type is initialized.
        /// </summary>
        private static readonly Dictionary<Type, SevAccessor[]> _sevAssociationTypes = new Dictionary<Type, SevAccessor[]>
        {
            {typeof(IPrjRc), new[] { 
                new SevAccessor(entity => GetObjectId(entity,nameof(IPrjRc.IsnPrj)),"PRJ_RC"),
                new SevAccessor(entity => GetObjectId(entity,nameof(IPrjRc.IsnPrjBatch)),"PRJ_RC.PRJ_BATCH", "SevAssociationBatch")
            } },
            {typeof(IPrjVisaSign), new[] { 
                new SevAccessor(entity => GetObjectId(entity,nameof(IPrjVisaSign.IsnPrjVisaSign)),"PRJ_VISA_SIGN")
            } },
            {typeof(IDocRc), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IDocRc.IsnDoc)),"DOC_RC") } },
            {typeof(IResolution), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IResolution.IsnResolution)),"RESOLUTION") } },
            {typeof(IRefFile), new[] { 
                 new SevAccessor(entity => GetObjectId(entity, nameof(IRefFile.IsnRefFile)), "REF_FILE"),
                 new SevAccessor(entity => GetObjectId(entity, nameof(IRefFile.IsnRefFile)), "REF_FILE.ETAG", "SevAssociationEtag")
            } },

            {typeof(IAddrCategoryCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IAddrCategoryCl.IsnLclassif)),"ADDR_CATEGORY_CL") } },
            {typeof(IArCategory), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IArCategory.IsnNode)),"AR_CATEGORY") } },
            {typeof(ICitizen), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(ICitizen.IsnCitizen)),"CITIZEN") } },
            {typeof(IContact), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IContact.IsnContact)),"CONTACT") } },
            {typeof(IDeliveryCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IDeliveryCl.IsnLclassif)),"DELIVERY_CL") } },
            {typeof(IDepartment), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IDepartment.Due)),"DEPARTMENT") } },
            {typeof(IDocTemplates), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IDocTemplates.IsnTemplate)),"DOC_TEMPLATES") } },
            {typeof(IDocgroupCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IDocgroupCl.Due)),"DOCGROUP_CL") } },
            {typeof(IEdsCategoryCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IEdsCategoryCl.IsnLclassif)),"EDS_CATEGORY_CL") } },
            {typeof(IFormatCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IFormatCl.IsnLclassif)),"FORMAT_CL") } },
            {typeof(ILinkCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(ILinkCl.IsnLclassif)),"LINK_CL") } },
            {typeof(INomenklCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(INomenklCl.IsnLclassif)),"NOMENKL_CL") } },
            {typeof(INotifyCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(INotifyCl.IsnLclassif)),"NOTIFY_CL") } },
            {typeof(IOrgTypeCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IOrgTypeCl.IsnLclassif)),"ORG_TYPE_CL") } },
            {typeof(IOrganizCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IOrganizCl.Due)),"ORGANIZ_CL") } },
            {typeof(IReestrtypeCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IReestrtypeCl.IsnLclassif)),"REESTRTYPE_CL") } },
            {typeof(IRegionCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IRegionCl.Due)),"REGION_CL") } },
            {typeof(IResolutionCategoryCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IResolutionCategoryCl.IsnLclassif)),"RESOLUTION_CATEGORY_CL") } },
            {typeof(IResprjPriorityCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IResprjPriorityCl.IsnLclassif)),"RESPRJ_PRIORITY_CL") } },
            {typeof(IResprjStatusCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IResprjStatusCl.IsnLclassif)),"RESPRJ_STATUS_CL") } },
            {typeof(IRubricCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IRubricCl.Due)),"RUBRIC_CL") } },
            {typeof(ISecurityCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(ISecurityCl.Securlevel)),"SECURITY_CL") } },
            {typeof(ISevChannel), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(ISevChannel.IsnLclassif)),"SEV_CHANNEL") } },
            {typeof(ISevParticipant), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(ISevParticipant.IsnLclassif)),"SEV_PARTICIPANT") } },
            {typeof(ISevRule), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(ISevRule.IsnLclassif)),"SEV_RULE") } },
            {typeof(ISignKindCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(ISignKindCl.IsnLclassif)),"SIGN_KIND_CL") } },
            {typeof(IStatusExecCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IStatusExecCl.IsnLclassif)),"STATUS_EXEC_CL") } },
            {typeof(IStatusReplyCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IStatusReplyCl.IsnLclassif)),"STATUS_REPLY_CL") } },
            {typeof(IVisaTypeCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IVisaTypeCl.IsnLclassif)),"VISA_TYPE_CL") } },
            {typeof(IFileTypeCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IFileTypeCl.IsnLclassif)),"FILE_TYPE_CL") } },
            {typeof(IDocvidCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IDocvidCl.IsnLclassif)),"DOCVID_CL") } },
            {typeof(IFileCategoryCl), new[] { new SevAccessor(entity => GetObjectId(entity,nameof(IFileCategoryCl.IsnLclassif)),"FILE_CATEGORY_CL") } },
        };

        /// <summary>
        /// Получение идентификатора объекта
        /// </summary>
        private static String GetObjectId(IKeyedEntity entity, String columnName)
        {
            // isn
            Object value = entity[columnName];
            // Only a boxed Int64 greater than zero counts as a numeric key. For example, 42L
            // becomes "ISN#42". A value of 0, or a negative value, falls through to the string
            // check and ends up as null.
            if ((value is Int64 isn) && (isn > 0))
            {
                return $"ISN#{isn}";
            }

            // IdRecord
            if (value is String idRecord)
            {
                // A string key, such as a Due column, is returned unchanged, without the ISN#
                // prefix.
                return idRecord;
            }

            // Null is returned for a null value, for non-positive Int64 values, and for any other
            // boxed type such as Int32.
            return null;
        }

        /// <summary>
        /// Обновление записи объекта доступа
        /// </summary>
        private static void FixSevAssociation(SevAccessor sevAccessor, IKeyedEntity entity, ISevAssociation sev)
        {
            // тут нужно именно присвоение идентификатора, а затем его формат изменится,
            // как только сохранение произойдет
            String objectId = sevAccessor.GetObjectId(entity);
            // When the key is not usable yet, the association keeps its previous ObjectId instead
            // of being cleared.
            if (objectId != null)
            {
                sev.ObjectId = objectId;
            }
        }

        #region IPolymorphicCorrector

        /// <summary>
        /// Корректировка типов у доступа на объект. 
        /// </summary>
        public Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
        {
            // The cast throws if the tracked entity does not implement IKeyedEntity.
            var entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();
            // Nothing is done when the entry's state fails IsAddOrUpdateOrUnchanged or when its
            // main interface has no row in the table.
            if (!entry.State.IsAddOrUpdateOrUnchanged() || !_sevAssociationTypes.TryGetValue(mainInterface, out var types))
            {
                return Task.CompletedTask;
            }

            foreach (var sevAccessor in types)
            {
                // A null association property is skipped, and no association is created here.
                if (entity[sevAccessor.SevPropertyName] != null)
                {
                    var sev = (ISevAssociation)entity[sevAccessor.SevPropertyName];
                    // The association's own change-tracker entry is fetched so that its state can
                    // be checked separately from the owner's.
                    var sevEntry = dataContextHelper.DataContext.Entry(sev);

                    // A change on either side triggers the update. Editing only the association
                    // still re-stamps it, and so does editing only the owner.
                    if (sevEntry.State.HasAnyChange() || entry.State.HasAnyChange())
                    {
                        // The object name comes from the accessor. For example, the second IPrjRc
                        // accessor writes "PRJ_RC.PRJ_BATCH" into the SevAssociationBatch record.
                        sev.ObjectName = sevAccessor.ObjectName;
                        FixSevAssociation(sevAccessor, entity, sev);
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Заполнение идентификатора объекта у доступа на объект. Нужно делать во время
        /// сохранения, а не после, так как при сохранении происходит формирование строк ключа.
        /// </summary>
        public Task FixPolymorphicKeyAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            // This null guard exists only here. The other corrector methods cast entry.Entity
            // without checking the entry.
            if (entry == null)
            {
                return Task.CompletedTask;
            }

            // This gate is narrower than the one in FixPolymorphicKindAsync. Entries passing only
            // IsAddOrUpdateOrUnchanged are skipped here.
            if (!entry.State.IsAddOrUpdate())
            {
                return Task.CompletedTask;
            }

            var entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();
            if (!_sevAssociationTypes.TryGetValue(mainInterface, out var types))
            {
                return Task.CompletedTask;
            }

            // Unlike FixPolymorphicKindAsync, this loop ignores the association's tracking state
            // and never touches ObjectName.
            foreach (var sevAccessor in types)
            {
                if (entity[sevAccessor.SevPropertyName] != null)
                {
                    var sev = (ISevAssociation)entity[sevAccessor.SevPropertyName];
                    FixSevAssociation(sevAccessor, entity, sev);
                }
            }

            return Task.CompletedTask;
        }

        #endregion
    }
}

/*
 * Enforces access rights and business rules when organizations, their contacts, bank details and
 * addresses, citizens and citizen statuses are saved. CheckRightsAsync works out the owning
 * organization or citizen of each changed entity and the tech right to check, then hands both to
 * VerifyRights. ApplyPreLogicAsync and ApplyPostLogicAsync record mutation entries and keep an
 * organization's own address fields and its address with Ordernum 1 in step. They also check
 * contacts and addresses and assign contact identifiers. Where a change cannot be made at once,
 * they set one of three instance flags that only ApplyLogicReverseAsync reads, so those hooks must
 * run first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class ClassifMutationLogic2 : BaseMutationLogic
    {
        /// <summary>
        /// Set in ApplyPostLogicAsync when an added or modified organization has no usable address
        /// with Ordernum 1; ApplyLogicReverseAsync then builds one from the organization's fields.
        /// </summary>
        private bool _needToCreateFirstAddressFromOrganiz;
        /// <summary>
        /// Set when the organization's address with Ordernum 1 differs from the organization but is
        /// detached, so it cannot be edited during post-logic and is reloaded and updated in the
        /// reverse step.
        /// </summary>
        private bool _needToUpdateFirstAddressFromOrganiz;
        /// <summary>
        /// Set in pre-logic when the organization's address with Ordernum 1 changes but the owning
        /// organization is not Modified in this save, so the organization is updated afterwards
        /// from the address.
        /// </summary>
        private bool _needToUpdateOrganizFromAddress;

        /// <summary>
        /// Maps the main interface of a saved entity to the tech right that CheckRightsAsync
        /// checks. Its indexer throws KeyNotFoundException for any other type. IAddress has no
        /// right here because CheckRightsAsync picks it from KindOwner: 106 gives the organization
        /// right and 109 the citizen right.
        /// </summary>
        public static readonly Dictionary<Type, TechRightBase> SupportedTypes = new Dictionary<Type, TechRightBase>
        {
            { typeof(ICitizen), TechRightDelo.Citizens },
            { typeof(ICitizenStatus), TechRightDelo.Citizens },
            { typeof(IContact), TechRightDelo.OrganizList },
            { typeof(IOrganizCl), TechRightDelo.OrganizList },
            { typeof(IBankRecvisit), TechRightDelo.OrganizList },
            { typeof(IAddress), null }
        };

        /// <summary>
        /// Key under which the rights cache marks a main entity whose own fields have already
        /// passed the fill-only check. Later entries with the same main entity in the same context
        /// skip that check.
        /// </summary>
        private const string CheckForNotEmptyChangingName = "CheckForNotEmptyChanging";

        public ClassifMutationLogic2(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <summary>
        /// Throws a business error unless the user may make this change. entityEntry is the entity
        /// being saved and mainEntry is the organization, citizen or citizen status it belongs to;
        /// the two are the same entry when a main entity is saved itself. Admin-level rules apply
        /// first, then add rules, then edit rules.
        /// </summary>
        internal static void VerifyRights(IMiddlewareContext context, User user, Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entityEntry,
            Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry mainEntry, TechRightBase right)
        {
            // Holding the classifier's tech right lifts the add and edit limits below, but not the
            // admin requirement for deletions.
            bool hasRightToAnything = user.HasTechRight(right);
            bool hasRightAdmin = user.HasDeloRight(AbsoluteRightDelo.Admin);
            // Any main entity that is not an organization, including a citizen status, is judged
            // by the citizen rights.
            bool hasRightAdd =
                (mainEntry.Entity is IOrganizCl)
                    ? user.HasDeloRight(AbsoluteRightDelo.AddOrganization)
                    : user.HasDeloRight(AbsoluteRightDelo.AddCitizen);
            // By the checks below, edit flag '1' allows free editing. Flag '2', held without '1',
            // only lets empty fields be filled and e-mail lists be extended.
            bool hasRightEdit = (mainEntry.Entity is IOrganizCl)
                ? (user.GetDeloRightFlag(AbsoluteRightDelo.EditOrganization) == '1')
                : (user.GetDeloRightFlag(AbsoluteRightDelo.EditCitizen) == '1');
            bool hasRightEditAll =
                (mainEntry.Entity is IOrganizCl)
                    ? (user.GetDeloRightFlag(AbsoluteRightDelo.EditOrganization) == '2')
                    : (user.GetDeloRightFlag(AbsoluteRightDelo.EditCitizen) == '2');

            // The main entity must implement IKeyedEntity, because the InsWho and UpdWho fields
            // are later read through its indexer.
            var mainKeyedEntity = (IKeyedEntity)mainEntry.Entity;
            if (!(mainKeyedEntity is IOrganizCl || mainKeyedEntity is ICitizen ||
                  mainKeyedEntity is ICitizenStatus))
                throw new InvalidOperationException(
                    "Некорректный тип аргумента mainEntry, допустимые значения: Организация и Граждане.");

            var mainOrganizEntity = mainKeyedEntity as IOrganizCl;
            // Deleting the main entity, changing its Deleted flag, or touching an organization
            // whose IsNode is 0 needs both the Admin right and the tech right. For example, a user
            // with the tech right but without Admin gets NO_RIGHT.
            if ((mainOrganizEntity != null && mainOrganizEntity.IsNode == 0) ||
                mainEntry.State == EntityState.Deleted ||
                (mainEntry.State == EntityState.Modified &&
                 mainEntry.AnyFieldsChanged(nameof(IOrganizCl.Deleted))))
            {
                if (!hasRightAdmin)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                        "NO_RIGHT",
                        Model.Localization.AbsoluteRightNames.Admin);

                if (!hasRightToAnything)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT",
                        right.Name);
            }
            else
            {
                // A newly added main entity passes with either the add right or the tech right.
                // Because Added is not in the state list below, an added main entity skips the
                // edit checks.
                if (mainEntry.State == EntityState.Added && !hasRightAdd && !hasRightToAnything)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                        mainKeyedEntity is IOrganizCl
                            ? "ORGANIZ_CL_NO_ADD_RIGHT"
                            : "CITIZEN_NO_ADD_RIGHT");
            }

            // Edit checks apply to citizens, citizen statuses and organizations with IsNode 1
            // whose entry is unchanged, modified or detached. This covers a child change such as a
            // contact whose organization itself is Unchanged.
            if ((mainOrganizEntity == null || mainOrganizEntity.IsNode == 1) &&
                (mainEntry.State == EntityState.Unchanged || mainEntry.State == EntityState.Modified ||
                 mainEntry.State == EntityState.Detached))
            {
                // A user with the add right but without edit flag '1' may still edit a record if
                // both its creator (InsWho) and its last editor (UpdWho) are that user.
                if (entityEntry.State.HasAnyChange() && !hasRightEdit && hasRightAdd &&
                    (long?) mainKeyedEntity.get___Item(nameof(IOrganizCl.InsWho)) == user.UserId &&
                    (long?) mainKeyedEntity.get___Item(nameof(IOrganizCl.UpdWho)) == user.UserId)
                {
                    // пользователь с правом добавления может редактировать запись, которую он создал и изменял последним
                    hasRightEdit = true;
                }

                // Holders of the tech right skip everything below, including the check on MedoId
                // changes.
                if (!hasRightToAnything)
                {
                    // Without flag '1' or '2' no change under this main entity is allowed.
                    if (!hasRightEdit && !hasRightEditAll)
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                            mainKeyedEntity is IOrganizCl ? "ORGANIZ_CL_NO_EDIT_RIGHT" : "CITIZEN_NO_EDIT_RIGHT");

                    // Fill-only mode. For organizations and citizens, existing values may not be
                    // overwritten, only empty ones filled. Entries whose main entity is a citizen
                    // status match neither branch, so they get no field checks here.
                    if (!hasRightEdit && hasRightEditAll)
                    {
                        if (mainKeyedEntity is IOrganizCl)
                        {
                            // The exception is built once and thrown by whichever check fails
                            // first, so every violation under an organization reports the same
                            // code.
                            var ex = ErrorHelper.CommonBusinessError<BusinessLogicException>(
                                "ORGANIZ_CL_NO_EDIT_RIGHT_ALL_FIELDS");

                            // поля организации обновлять нельзя, но можно заполнять, если они пустые
                            if (context.GetDeloContext().GetRightsCache(CheckForNotEmptyChangingName, mainKeyedEntity) != true)
                            {
                                // The main entity's own fields are checked only the first time one
                                // of its entries is verified in this context.
                                ClassifHelper.CheckForNotEmptyChanging(mainEntry, ex, null);
                            }

                            // The cache is only set after the check above has passed, because a
                            // failing check throws before reaching it.
                            context.GetDeloContext().SetRightsCache(CheckForNotEmptyChangingName, mainKeyedEntity, true);

                            if (entityEntry.Entity is IContact)
                            {
                                // поля контактов обновлять нельзя, но можно заполнять, если они пустые
                                ClassifHelper.CheckForNotEmptyChanging(entityEntry, ex,
                                    new[] { nameof(IContact.EMail), nameof(IContact.Ordernum) });

                                // EMail is checked separately by CheckEMail, which allows an
                                // existing address list to be extended but not shortened.
                                CheckEMail(entityEntry, ex);
                            }

                            // Bank details, addresses and organization attribute values are
                            // checked on all their fields.
                            if (entityEntry.Entity is IBankRecvisit || entityEntry.Entity is IAddress ||
                                entityEntry.Entity is IArOrganizValue)
                            {
                                ClassifHelper.CheckForNotEmptyChanging(entityEntry, ex, null);
                            }
                        }
                        else if (mainKeyedEntity is ICitizen)
                        {
                            var ex = ErrorHelper.CommonBusinessError<BusinessLogicException>(
                                "CITIZEN_NO_EDIT_RIGHT_ALL_FIELDS");

                            // поля граждан обновлять нельзя, но можно заполнять, если они пустые
                            if (context.GetDeloContext().GetRightsCache(CheckForNotEmptyChangingName, mainKeyedEntity) != true)
                            {
                                // Unlike the organization branch, the citizen's EMail is checked
                                // on every call, not only the first, because CheckEMail is outside
                                // the cache test.
                                ClassifHelper.CheckForNotEmptyChanging(mainEntry, ex, new[] { nameof(ICitizen.EMail) });
                            }

                            context.GetDeloContext().SetRightsCache(CheckForNotEmptyChangingName, mainKeyedEntity, true);

                            CheckEMail(mainEntry, ex);

                            // Citizen statuses, addresses and citizen attribute values under the
                            // citizen are checked on all their fields.
                            if (entityEntry.Entity is ICitizenStatus || entityEntry.Entity is IAddress ||
                                entityEntry.Entity is IArCitizenValue)
                            {
                                ClassifHelper.CheckForNotEmptyChanging(entityEntry, ex, null);
                            }
                        }
                    }

                    // Without the tech right, no contact may gain, lose or change a MedoId. This
                    // applies under edit flag '1' as well: adding a contact with a MedoId,
                    // deleting one that had one, or modifying the field.
                    if (entityEntry.Entity is IContact contact1 && (
                            (entityEntry.State == EntityState.Added && !string.IsNullOrEmpty(contact1.MedoId)) ||
                            (entityEntry.State == EntityState.Deleted &&
                             !string.IsNullOrEmpty(
                                 (string) entityEntry.OriginalValues[nameof(IContact.MedoId)])) ||
                            (entityEntry.State == EntityState.Modified &&
                             entityEntry.AnyFieldsChanged(nameof(IContact.MedoId)))))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_MEDO",
                            right.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Passes when every semicolon-separated item of the original value is still present in the
        /// new value. Order does not matter, but each item is compared as an exact, case-sensitive
        /// string. For example, "a@x;b@x" to "b@x;a@x;c@x" passes, "a@x" fails, and "a@x; b@x"
        /// fails because " b@x" is not "b@x". An empty original value allows any change.
        /// </summary>
        private static void CheckEMail(EntityEntry entityEntry, Exception ex)
        {
            // не дадим обновить поле EMail, если измененное значение не добавляет уже имеющиеся элементы
            // обычное сравнение в строках годится, т.к. последовательность email в системе не меняется специально
            if (entityEntry.State == EntityState.Modified &&
                entityEntry.AnyFieldsChanged(nameof(IContact.EMail)) &&
                !string.IsNullOrEmpty((string) entityEntry.OriginalValues[nameof(IContact.EMail)]))
            {
                // Reading through IKeyedEntity by field name lets the same check serve contacts
                // and citizens, as both expose an EMail field.
                var entityCur = (IKeyedEntity) entityEntry.Entity;
                // Clearing a non-empty e-mail field always fails.
                if (string.IsNullOrEmpty((string) entityCur.get___Item(nameof(IContact.EMail))))
                    throw ex;

                var emailSplits = ((string) entityCur.get___Item(nameof(IContact.EMail))).Split(';');
                var emailSplitsOrig = ((string) entityEntry.OriginalValues[nameof(IContact.EMail)]).Split(';');
                foreach (var splitEmailOrig in emailSplitsOrig)
                {
                    if (!emailSplits.Contains(splitEmailOrig))
                        throw ex;
                }
            }
        }

        /// <summary>
        /// Merges the contacts listed in a CustomArgumentContactJoin context argument into one
        /// target contact of the saved organization. It does nothing when the argument is absent,
        /// has no target, or has an empty list.
        /// </summary>
        private async Task JoinContactsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            var organiz = (IOrganizCl)entityEntry.Entity;

            if (Context.TryGetValue(out CustomArgumentContactJoin contactJoin))
            {
                if (contactJoin.isnContact.HasValue && contactJoin.isnContactsForJoin != null && contactJoin.isnContactsForJoin.Length > 0)
                {
                    var contacts = await DataContextHelper.GetCollectionAsync(organiz, p => p.Contacts, cancellationToken, false);

                    // Resolves an id to a contact already stored for this organization. It rejects
                    // null or zero ids, ids not among the organization's contacts, contacts added
                    // in this same save, and the default contact with Ordernum 0.
                    Func<long?, long> getIsnContactVerified = (isn) =>
                    {
                        if (isn == null || isn == 0)
                            throw new InvalidOperationException(SystemErrors.ContactJoinIsnIsNull);

                        var contact = contacts.Where(contact => contact.IsnContact == isn).FirstOrDefault();
                        if (contact == null)
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CONTACT_JOIN_CONTACT_NOT_FOUND", isn.ToString());

                        if (DataContext.Entry(contact).State == EntityState.Added)
                            throw new InvalidOperationException(string.Format(SystemErrors.ContactJoinContactHasAddedState, isn.ToString()));

                        if (contact.Ordernum == 0)
                            throw new InvalidOperationException(string.Format(SystemErrors.ContactJoinZeroContactIsNotAcceptable, isn.ToString()));

                        return isn.Value;
                    };

                    // The target is verified before any join, so a bad target fails without
                    // merging anything.
                    long isnContactVerified = getIsnContactVerified(contactJoin.isnContact);

                    foreach (var isnContactForJoin in contactJoin.isnContactsForJoin)
                    {
                        long isnContactForJoinVerified = getIsnContactVerified(isnContactForJoin);
                        // An id equal to the target is skipped rather than merged into itself.
                        if (isnContactForJoinVerified != isnContactVerified)
                        {
                            var result = await DataContextHelper.JoinClassifAsync("CONTACT", isnContactVerified, isnContactForJoinVerified, null, null, cancellationToken);
                            // Success is recognized by "join_ok" appearing anywhere in the first
                            // result string, ignoring case. The second string becomes the error
                            // detail otherwise.
                            if (result.Item1.ToLower().IndexOf("join_ok") != -1)
                            {
                                var contact = contacts.Where(contact => contact.IsnContact == isnContactForJoinVerified).First();
                                // The merged contact is detached so that later saves in this
                                // mutation do not write it back.
                                DataContext.Entry(contact).State = EntityState.Detached;
                            }
                            else
                            {
                                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CONTACT_JOIN_ERROR", result.Item2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure a newly added organization has a default contact with Ordernum 0, creating
        /// and saving one if none exists.
        /// </summary>
        private async Task ApplyOrganizClReverseAsync(MutationEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            IOrganizCl organiz = (IOrganizCl)entityEntry.Entity;

            if (entityEntry.State == EntityState.Added)
            {
                if (!(await DataContextHelper.GetCollectionAsync(organiz, p => p.Contacts, cancellationToken, false)).Any(c => c.Ordernum == 0))
                {
                    IContact contact = DataContext.CreateContact();
                    contact.Ordernum = 0;
                    organiz.Contacts.Add(contact);
                    DataContext.SetAddedState(contact);
                    await SaveChangesAsync(null, cancellationToken);
                }
            }
        }

        /// <summary>
        /// After a contact is added, copies the global id of its SEV association into SevIndex. The
        /// association is found by object name "CONTACT" and object id "ISN#" plus the contact's
        /// IsnContact. Unlike the other reverse steps, it saves through DataContext directly.
        /// </summary>
        private async Task ApplyContactReverseAsync(MutationEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            IContact contact = (IContact)entityEntry.Entity;

            if (entityEntry.State == EntityState.Added)
            {
                ISevAssociation sevAssoc = await DataContextHelper.GetEntityAsync<ISevAssociation>(cancellationToken, 
                    ("ObjectName", "CONTACT"),
                    ("ObjectId", $"ISN#{contact.IsnContact}"));

                if (sevAssoc != null)
                {
                    if (sevAssoc.GlobalId != null)
                    {
                        contact.SevIndex = sevAssoc.GlobalId;
                        await DataContext.SaveChangesAsync(cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Checks a saved contact against its organization. It covers the single default contact
        /// (Ordernum 0), the Deleted flags of contact and organization kept in step, and the
        /// required fields of ordinary contacts.
        /// </summary>
        public static async Task CheckContactAsync(EntityEntry entityEntry, IDataContext db,
            DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default(CancellationToken))
        {
            var contact = (IContact)entityEntry.Entity;
            
            var organiz = await dataContextHelper.GetEntityFromReferenceAsync(contact, p => p.OrganizCl, cancellationToken);
            var organizEntry = db.Entry(organiz);

            if (contact.Ordernum == 0)
            {
                if (organiz.Deleted == 0)
                {
                    // The default contact cannot be marked deleted on its own while the
                    // organization is live. It may be when the organization's own Deleted flag
                    // changes in the same save.
                    if (contact.Deleted == 1 && entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(contact.Deleted)) &&
                        !organizEntry.AnyFieldsChanged(nameof(organiz.Deleted)))
                    {
                        throw new InvalidOperationException(SystemErrors.OrganizClLogicDeleteDefaultContact);
                    }
                }

                if (entityEntry.State == EntityState.Added ||
                    (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(contact.Ordernum))))
                {
                    // Adding a default contact, or changing an existing contact's Ordernum to 0,
                    // fails if any other contact of the organization already has Ordernum 0.
                    if ((await dataContextHelper.GetCollectionAsync(organiz, p => p.Contacts, cancellationToken, false))
                        .Any(c => c.Ordernum == 0 && c != contact))
                    {
                        throw new InvalidOperationException(SystemErrors.OrganizClDefaultContactAlreadyExists);
                    }
                }
            }

            if (entityEntry.State == EntityState.Added)
            {
                // A contact added to an organization that is already deleted is marked deleted as
                // well, so the next check does not reject it.
                if (contact.Deleted == 0 && organiz.Deleted == 1 &&
                    (entityEntry.State == EntityState.Added ||
                        (entityEntry.State == EntityState.Modified && organizEntry.AnyFieldsChanged(nameof(organiz.Deleted)))))
                {
                    contact.Deleted = 1;
                }
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                // A live contact under a deleted organization is rejected unless the
                // organization's Deleted flag changes in this same save. For example, editing a
                // contact of an organization deleted earlier fails.
                if (contact.Deleted == 0 && organiz.Deleted == 1 && !organizEntry.AnyFieldsChanged(nameof(organiz.Deleted)))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ORGANIZ_CL_DELETED_HAS_NON_DELETED_CONTACTS");
                }

                if (contact.Ordernum != 0)
                {
                    // An organization whose IsNode is 0 may hold only the default contact.
                    if (organiz.IsNode == 0)
                    {
                        throw new InvalidOperationException(SystemErrors.OrganizClNodeHasWrongContacts);
                    }

                    // Contact task #227266 (Cassandra-9253)
                    if (string.IsNullOrEmpty(contact.Surname) && string.IsNullOrEmpty(contact.Duty) && string.IsNullOrEmpty(contact.Department))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ORGANIZ_CL_CONTACT_REQUIRED_FIELDS_IS_NULL");
                    }
                }
            }
        }

        /// <summary>
        /// Rejects deletion of an organization's default contact, the one with Ordernum 0.
        /// </summary>
        public static void CheckDeleteContact(EntityEntry entityEntry)
        {
            var contact = (IContact)entityEntry.Entity;

            if (contact.Ordernum == 0)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ORGANIZ_CL_DELETE_DEFAULT_CONTACT");
            }
        }


        /// <summary>
        /// Records a MutationEntry with original and current values for organizations, contacts and
        /// addresses. ApplyLogicReverseAsync later takes the first entry whose IsBase is set.
        /// Address entries are also checked and synchronized here, before rights and post-logic
        /// run.
        /// </summary>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (entityEntry.Entity is IOrganizCl || entityEntry.Entity is IContact)
            {
                Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues));
            }
            else if (entityEntry.Entity is IAddress address)
            {
                Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues));

                // #234179 (разрешаем удалить первый адрес у организации, если в БД есть другой адрес, который будет
                // переименован в первый)
                if (entityEntry.State == EntityState.Deleted && address.KindOwner == 106 && address.Ordernum == 1)
                {
                    // Deleting an organization address with Ordernum 1 is allowed only while some
                    // other tracked address that is not being deleted has Ordernum 1. The search
                    // covers every tracked address, whichever owner it has.
                    if (!((MutationContext)Context).GetChangeTrackerIndex().GetEntityEntries<IAddress>()
                        .Where(p => p.State != EntityState.Deleted && p.Entity.Ordernum == 1).Any())
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ADDRESS_ORGANIZ_FIRST_DELETE");
                    }
                }

                if (entityEntry.State == EntityState.Modified)
                {
                    // An address cannot be moved to another owner, neither by owner kind nor by
                    // owner id.
                    if (entityEntry.AnyFieldsChanged(nameof(address.KindOwner)) ||
                        entityEntry.AnyFieldsChanged(nameof(address.IsnOwner)))
                    {
                        throw new InvalidOperationException(
                            string.Format(SystemErrors.COLUMN_CHANGE, 
                            Model.Properties.Resources.Address_KindOwner_name, 
                            Model.Properties.Resources.Address_name));
                    }

                    // A change to the location fields of an organization's first address is
                    // mirrored into the organization's Address, Zipcode, City and IsnRegion.
                    if (address.KindOwner == 106 && address.Ordernum == 1 &&
                        entityEntry.AnyFieldsChanged(nameof(address.Addres), nameof(address.Zipcode),
                        nameof(address.Settlement), nameof(address.IsnRegion)))
                    {
                        // When the Owner navigation is not loaded, the organization is looked up
                        // by its IsnNode.
                        var owner = address.Owner ?? await DataContextHelper.GetEntityByKeyAsync<IOrganizCl>("IsnNode", address.IsnOwner, cancellationToken, CacheUse.Normal);
                        var organiz = (IOrganizCl)owner;
                        var organizEntry = DataContext.Entry(organiz);

                        if (organiz.Address != address.Addres || organiz.Zipcode != address.Zipcode 
                            || organiz.City != address.Settlement
                            || organiz.IsnRegion != address.IsnRegion)
                        {
                            // The organization is only edited directly when it is already Modified
                            // in this save. Otherwise the reverse step loads it, tracks it and
                            // saves it.
                            if (organizEntry.State == EntityState.Modified)
                            {
                                organiz.Address = address.Addres;
                                organiz.Zipcode = address.Zipcode;
                                organiz.City = address.Settlement;
                                organiz.IsnRegion = address.IsnRegion;
                            }
                            else
                            {
                                _needToUpdateOrganizFromAddress = true;
                            }
                        }
                    }
                }

                // KindOwner is validated against 106 and 109, the two owner kinds that
                // CheckRightsAsync handles.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IAddress, long?>(address.KindOwner, nameof(address.KindOwner), 106, 109);
                // The owner id is only required when no Owner object is attached, because a newly
                // added owner may not have its id yet.
                if (address.Owner == null)
                {
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IAddress, long?>(address.IsnOwner, nameof(address.IsnOwner));
                }
            }
        }

        /// <summary>
        /// Chooses the tech right and the main entry for the saved entity, then calls VerifyRights.
        /// Contacts and bank details are judged through their organization, and addresses through
        /// their organization or citizen owner.
        /// </summary>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            // можно было бы сделать или через иерархию контекстов, или через Union между Organiz и Citizen (и даже может делается), но проще как-то так
            var type = entityEntry.Entity.GetDataContextMainInterface();
            var right = SupportedTypes[type];
            if (entityEntry.Entity is IAddress address)
            {
                if (address.KindOwner == 106)
                {
                    right = TechRightDelo.OrganizList;
                }
                else if (address.KindOwner == 109)
                {
                    right = TechRightDelo.Citizens;
                }
                else
                {
                    // Any owner kind other than 106 or 109 is rejected before an owner lookup is
                    // tried.
                    throw new InvalidOperationException("Could not find address owner");
                }
            }

            Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry mainEntry = null;

            if (entityEntry.Entity is IOrganizCl || entityEntry.Entity is ICitizen || entityEntry.Entity is ICitizenStatus)
            {
                mainEntry = entityEntry;
            }
            else if (entityEntry.Entity is IBankRecvisit)
            {
                var organiz = await DataContextHelper.GetEntityFromReferenceAsync((IBankRecvisit)entityEntry.Entity, p => p.OrganizCl, cancellationToken);
                mainEntry = DataContext.Entry(organiz);
            }
            else if (entityEntry.Entity is IContact)
            {
                var organiz = await DataContextHelper.GetEntityFromReferenceAsync((IContact)entityEntry.Entity, p => p.OrganizCl, cancellationToken);
                mainEntry = DataContext.Entry(organiz);
            }
            else if (entityEntry.Entity is IAddress)
            {
                address = (IAddress)entityEntry.Entity;
                if (address.KindOwner == 106)
                {
                    // Organizations are looked up by IsnNode and citizens by primary key, each
                    // only when the Owner navigation is not already set.
                    var owner = address.Owner ?? await DataContextHelper.GetEntityByKeyAsync<IOrganizCl>("IsnNode", address.IsnOwner, cancellationToken, CacheUse.Normal);
                    mainEntry = DataContext.Entry(owner);
                }
                else if (address.KindOwner == 109)
                {
                    var owner = address.Owner ?? await DataContextHelper.GetEntityByPrimaryKeyAsync<ICitizen>(address.IsnOwner, cancellationToken, CacheUse.Normal);
                    mainEntry = DataContext.Entry(owner);
                }
            }

            VerifyRights(Context, User, entityEntry, mainEntry, right);
        }

        /// <summary>
        /// Runs after rights are checked. For organizations it keeps the first address in step and
        /// runs contact joins. For citizens it fills defaults and validates them, for addresses it
        /// blocks deletions that are still referenced, and for contacts it assigns IsnContact.
        /// </summary>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (entityEntry.Entity is IOrganizCl organiz)
            {
                // Contact task #227262 (Cassandra-8097) assigns Address[1] = organiz.Address when Insert|Update organiz
                if (entityEntry.State.IsAddOrUpdate())
                {
                    // The address list supplies every existing address of the organization used by
                    // both branches below.
                    var addresses = await DataContextHelper.GetAddressListAsync(organiz, cancellationToken, CacheUse.Normal);

                    if (entityEntry.State == EntityState.Added)
                    {
                        // A new organization reuses an existing address whose four location fields
                        // match its own, instead of creating a duplicate.
                        var existedAddress1 = addresses.Where(p => 
                            p.Addres == organiz.Address &&
                            p.IsnRegion == organiz.IsnRegion &&
                            p.Settlement == organiz.City &&
                            p.Zipcode == organiz.Zipcode)
                            .FirstOrDefault();

                        if (existedAddress1 == null)
                        {
                            _needToCreateFirstAddressFromOrganiz = true;

                            // The numbered addresses are shifted up to free position 1 for the
                            // address the reverse step will create. For example, orders 1 and 2
                            // become 2 and 3.
                            if (addresses.Any(p => p.Ordernum == 1))
                            {
                                foreach (var address in addresses)
                                {
                                    if (address.Ordernum.HasValue)
                                    {
                                        address.Ordernum = address.Ordernum + 1;
                                    }
                                }
                            }
                        }
                        else
                        {
                            existedAddress1.Ordernum = 1;
                            // The matching address takes position 1, and the others move up by one
                            // only if another address also held 1. For example, A=1, B=2 (match)
                            // and C=3 become B=1, A=2 and C=4.
                            if (addresses.Any(p => p.Ordernum == 1 && p != existedAddress1))
                            {
                                foreach (var address in addresses)
                                {
                                    if (address != existedAddress1)
                                    {
                                        if (address.Ordernum.HasValue)
                                        {
                                            address.Ordernum = address.Ordernum + 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (entityEntry.State == EntityState.Modified)
                    {
                        // SingleOrDefault throws if more than one live address has Ordernum 1.
                        var address1 = addresses.Where(
                            p => p.Ordernum == 1 && DataContext.Entry(p).State != EntityState.Deleted).SingleOrDefault();

                        if (address1 == null)
                        {
                            _needToCreateFirstAddressFromOrganiz = true;
                        }
                        else
                        {
                            if (organiz.Address != address1.Addres || organiz.Zipcode != address1.Zipcode
                                || organiz.City != address1.Settlement
                                || organiz.IsnRegion != address1.IsnRegion)
                            {
                                // A detached address cannot be changed through the context here,
                                // so the reverse step reloads and updates it instead.
                                if (DataContext.Entry(address1).State != EntityState.Detached)
                                {
                                    // апдейтим адрес
                                    address1.Addres = organiz.Address;
                                    address1.Zipcode = organiz.Zipcode;
                                    address1.Settlement = organiz.City;
                                    address1.IsnRegion = organiz.IsnRegion;
                                }
                                else
                                {
                                    _needToUpdateFirstAddressFromOrganiz = true;
                                }
                            }
                        }
                    }
                }

                // Runs for every organization entry, whatever its state, and does nothing unless a
                // contact join argument was passed.
                await JoinContactsAsync(entityEntry, cancellationToken);
            }
            else if (entityEntry.Entity is ICitizen citizen)
            {
                // Only on update, an empty or zero Weight is set to the citizen's own IsnCitizen.
                // For example, citizen 500 with Weight 0 gets Weight 500.
                if (entityEntry.State == EntityState.Modified && (citizen.Weight == null || citizen.Weight == 0))
                {
                    citizen.Weight = citizen.IsnCitizen;
                }

                if (entityEntry.State == EntityState.Added)
                {
                    if (citizen.MailFormat == null)
                    {
                        citizen.MailFormat = PassportType.MKRF;
                    }
                }

                // Protected is validated against the values 0 and 1.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<ICitizen, long?>(citizen.Protected, nameof(citizen.Protected), 0, 1);
            }
            else if (entityEntry.Entity is IAddress address)
            {
                if (entityEntry.State == EntityState.Deleted)
                {
                    // Не будем удалять адрес, если его указывают актуальные рассылки или посылки
                    // отдельную таблицу о таких записях не ведём, т.к. эта схема в проект не вносилась

                    if (await DataContext.RefSends.Where(rs => rs.IsnAddress == address.IsnAddress).AnyAsync(cancellationToken))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ADDRESS_REF_SEND_EXISTS", address.IsnAddress);
                    }

                    if (await DataContext.SendPackages.Where(p => p.IsnAddress == address.IsnAddress).AnyAsync(cancellationToken))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ADDRESS_SEND_PACKAGE_EXISTS", address.IsnAddress);
                    }
                }
            }
            else if (entityEntry.Entity is IContact contact)
            {
                // Jira Cassandra-8097. заполним в контакте код первой организации (Ordernum равен 0)
                if (entityEntry.State == EntityState.Added)
                {
                    // The default contact shares its id with the organization's IsnNode, while
                    // every other new contact takes the next value of the seq_classif sequence.
                    // For example, an organization with IsnNode 42 gets default contact 42.
                    if (contact.Ordernum == 0)
                    {
                        IOrganizCl owner = await DataContextHelper.GetEntityFromReferenceAsync(contact, p => p.OrganizCl, cancellationToken);
                        contact.IsnContact = owner.IsnNode;
                    }
                    else
                    {
                        contact.IsnContact = await DataContextHelper.GetSeqAsync("seq_classif", cancellationToken);
                    }
                }

                // нам нужно обновить SevIndex контакта, но глобальный ид для него неизвестен.
                // Поэтому делаем это в ApplyLogicReverseAsync
            }
        }

        /// <summary>
        /// Completes the mutation after the main save, using the first IsBase entry and the flags
        /// set by the earlier hooks. Each step saves on its own, and nothing happens if no base
        /// entry exists.
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            if (baseEntry == null)
            {
                return;
            }

            var type = baseEntry.Entity.GetDataContextMainInterface();

            if (type == typeof(IOrganizCl))
            {
                await ApplyOrganizClReverseAsync(baseEntry, cancellationToken);
            }
            else if (type == typeof(IContact))
            {
                await ApplyContactReverseAsync(baseEntry, cancellationToken);
            }

            // The flag is only set for organization entries, so the base entry is cast to an
            // organization. The new address takes Ordernum 1 and the organization's four location
            // fields.
            if (_needToCreateFirstAddressFromOrganiz)
            {
                IOrganizCl organiz = (IOrganizCl)baseEntry.Entity;
                var address = DataContext.CreateAddress();
                address.IsnOwner = organiz.IsnNode;
                address.KindOwner = 106;
                address.Owner = organiz;
                address.Ordernum = 1;
                address.Zipcode = organiz.Zipcode;
                address.IsnRegion = organiz.IsnRegion;
                address.Settlement = organiz.City;
                address.Addres = organiz.Address;
                DataContext.SetAddedState(address);
                await SaveChangesAsync(null, cancellationToken);
            }

            if (_needToUpdateFirstAddressFromOrganiz)
            {
                // для организации найти первый адрес (Ordernum=1) и обновить ему значения из организации
                IOrganizCl organiz = (IOrganizCl)baseEntry.Entity;
                // Single throws unless exactly one address with Ordernum 1 exists. EnsureTracked
                // then makes the detached address saveable.
                var address = (await DataContextHelper.GetAddressListAsync(organiz, cancellationToken, CacheUse.Normal)).Single(p => p.Ordernum == 1);
                DataContext.EnsureTracked(address);
                address.Zipcode = organiz.Zipcode;
                address.IsnRegion = organiz.IsnRegion;
                address.Settlement = organiz.City;
                address.Addres = organiz.Address;
                await SaveChangesAsync(null, cancellationToken);
            }

            // апдейтим организацию из адреса (был бы первым)
            if (_needToUpdateOrganizFromAddress)
            {
                // This flag is only set for address entries, so the base entry is the changed
                // address, and its owner is loaded by IsnNode when not attached.
                var address = (IAddress)baseEntry.Entity;
                var organiz = (IOrganizCl)(address.Owner ?? await DataContextHelper.GetEntityByKeyAsync<IOrganizCl>("IsnNode", address.IsnOwner, cancellationToken, CacheUse.Normal));
                DataContext.EnsureTracked(organiz);
                organiz.Zipcode = address.Zipcode;
                organiz.IsnRegion = address.IsnRegion;
                organiz.City = address.Settlement;
                organiz.Address = address.Addres;
                await SaveChangesAsync(null, cancellationToken);
            }
        }
    }
}

/*
 * Validates, normalizes and authorizes each change to a send record (IRefSend) that belongs to a
 * DocRc correspondence card, as one stage of the storage mutation pipeline. ApplyPreLogicAsync
 * captures the entity, its original values, the parent DocRc and its Docgroup. CheckRightsAsync
 * then decides whether the change counts as sending and needs registry or mark-send rights.
 * ApplyPostLogicAsync enforces field rules, fills defaults and collects data that
 * ApplyLogicAfterAsync (specimen check) and ApplyLogicReverseAsync (journal, export, save) use
 * later. Instances that handle sends of the same DocRc share state through Context.UserData keys
 * and DeloContext logic states, so per-document work runs once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using CacheUse = Briraria.Delo.Platform.Storage.Services.CacheUse;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Mutation-lógica de los envíos de los DocRc
    /// </summary>
    public class RefSendMutationLogic : BaseDocRcMutationLogic
    {
        /// <summary>
        /// Records which addressee fields of a send are filled. A valid send sets exactly one bit,
        /// so combinations such as Citizen|Inner (value 5) are rejected in ApplyPostLogicAsync.
        /// </summary>
        [Flags]
        private enum Addressee
        {
            None = 0,
            Citizen = 1,
            Outer = 2,
            Inner = 4,
        }

        /// <summary>
        /// Sends of the current DocRc that also need a journal entry. ApplyPostLogicAsync fills it
        /// only in the instance that first claims the DocRc, and ApplyLogicReverseAsync writes the
        /// entries from it.
        /// </summary>
        private readonly List<IRefSend> _refSendToJournal = new List<IRefSend>();

        /// <summary>
        /// Código de la promesa que contendrá los <see cref="IRefSend"/> que tambien necesitan entrar en el Journal.
        /// </summary>
        private const string _refSendToJournalCode = "RefSendMutationLogic_RefSendToJournal";

        /// <summary>
        /// Prefix of the Context.UserData key, joined with DocRc.IsnDoc, so every send mutation of
        /// one document adds to the same list of original numbers.
        /// </summary>
        private const string sentOrigsCode = "RefSend.SentOrigsCode";

        /// <summary>
        /// Lazily built map from department Due to that department's contact id. It stays null
        /// until GetRefSendHoleAsync first runs, and is then reused for the rest of this instance's
        /// life.
        /// </summary>
        private Dictionary<string, long> _refSendHole;

        /// <summary>
        /// Snapshot of the send as loaded, compared with RefSend to detect changes to registry,
        /// send date and delivery.
        /// </summary>
        protected IRefSend OriginalRefSend;
        protected IRefSend RefSend;
        protected Docgroup Docgroup;

        public RefSendMutationLogic(IServiceProvider provider,
            IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <summary>
        /// Each filled field adds its bit independently; a send counts as Outer when either
        /// DueOrganiz or IsnContact is set.
        /// </summary>
        private static Addressee GetAddressee(IRefSend refSend)
        {
            var result = Addressee.None;
            if (refSend.IsnCitizen != null)
            {
                result |= Addressee.Citizen;
            }

            if (!string.IsNullOrEmpty(refSend.DueOrganiz) || refSend.IsnContact != null)
            {
                result |= Addressee.Outer;
            }

            if (!string.IsNullOrEmpty(refSend.DueDep))
            {
                result |= Addressee.Inner;
            }

            return result;
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, 
            CancellationToken cancellationToken = default)
        {
            // Registers the entry in Entries; ApplyLogicReverseAsync later takes the first entry
            // marked IsBase from this list for export.
            Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true,
                entityEntry.OriginalValues, entityEntry.CurrentValues, true));

            RefSend = (IRefSend) entityEntry.Entity;

            // Original values must be read before later steps change fields such as IsnReestr,
            // SendingType or SendDate on the tracked entity.
            OriginalRefSend = DataContextHelper.GetOriginalEntity<IRefSend>(RefSend);

            SysParms = await DataContextHelper.GetSysParmsAsync(cancellationToken);

            // In this case DocRc and Docgroup stay unset; the post, after and reverse stages check
            // the same argument and return early too.
            if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
            {
                // Si se está borrando un ciudadano, salir sin revisión de restricciones ya que el vinculado a una correspondencia no se puede borrar
                return;
            }

            // Loads the parent card through its "DocRc" reference; its Docgroup supplies the
            // automatic-send defaults used in CheckRightsAsync and the copy-count flag used in
            // ApplyPostLogicAsync.
            await InitDocRcFromReferenceAsync(@"DocRc", RefSend, cancellationToken);
            Docgroup = await ServiceProvider.GetRequiredService<DocgroupCachingService>()
                .GetDocgroupAsync(DocRc.DueDocgroup, cancellationToken);
        }

        /// <summary>
        /// Comprueba derecho de tratamiento sobre los envíos de correo interno
        /// </summary>
        private async Task CheckRightsInnerAsync(IRefSend refSend, 
            CancellationToken cancellationToken = default)
        {
            // Outgoing external send: an explicit DepToOut type, or an Unknown type with no
            // internal department. The absolute SendRegistry right is always required here.
            if (refSend.SendingType == SendingType.DepToOut ||
                refSend.SendingType.GetValueOrDefault() == SendingType.Unknown && string.IsNullOrEmpty(refSend.DueDep))
            {
                if (!User.HasDeloRight(AbsoluteRightDelo.SendRegistry))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                        AbsoluteRightNames.SendRegistry);
                }

                // A send not yet in a registry (IsnReestr null or below 1) by a user without
                // unlimited registry sending also needs the SendRegistry right for its own sending
                // department; an empty DueSendingDep fails this check.
                if ((refSend.IsnReestr == null || refSend.IsnReestr < 1) && !User.HasSendRegistryUnlimit())
                {
                    if (string.IsNullOrEmpty(refSend.DueSendingDep) || !await UserRightsHelperService
                            .HasDeloRightForAsync(AbsoluteRightDelo.SendRegistry, refSend.DueSendingDep,
                                cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("REF_SEND_NO_SEND_RIGHT");
                    }
                }

                return;
            }

            // Internal send: DepToDepOut, or Unknown with a department filled. Either the absolute
            // registry right or the card mark-send right is enough.
            if (refSend.SendingType == SendingType.DepToDepOut ||
                refSend.SendingType.GetValueOrDefault() == SendingType.Unknown && !string.IsNullOrEmpty(refSend.DueDep))
            {
                if (!User.HasDeloRight(AbsoluteRightDelo.SendRegistry) &&
                    !await DocRcSecurityService.CanMarkSendAsync(cancellationToken))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE",
                        AbsoluteRightNames.SendRegistry, CardRightNames.MarkSend);
                }

                return;
            }

            // Any other type, for example CitToOut, needs only the card mark-send right.
            if (!await DocRcSecurityService.CanMarkSendAsync(cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.MarkSend);
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // Order matters: base checks first, then the once-per-document edit check, then the
            // send-specific rights.
            await base.CheckRightsAsync(entityEntry, cancellationToken);

            await CheckBaseEditRightsAsync(cancellationToken);

            // When a new card's docgroup marks outer sends automatically, loads the contacts
            // listed by that rule; matching sends may skip the rights check below.
            IEnumerable<IContact> outerSendingByRule = null;
            if (DocRcState == EntityState.Added && Docgroup.DocDefaultValues.SendOuterMarkSend())
            {
                if (Docgroup.DocDefaultValues.SendIsnListOrganiz() != null)
                {
                    outerSendingByRule = await DataContextHelper.GetClassifFromUserList<IContact>(
                        Docgroup.DocDefaultValues.SendIsnListOrganiz().Value, "IsnContact", true, 1L,
                        CacheUse.Normal, cancellationToken);
                }
            }

            // Same for inner sends: loads the department list from the docgroup rule, again only
            // for a card being added.
            IEnumerable<IDepartment> innerSendingByRule = null;
            if (DocRcState == EntityState.Added && Docgroup.DocDefaultValues.SendMarksend())
            {
                if (Docgroup.DocDefaultValues.SendIsnListDep() != null)
                {
                    innerSendingByRule = await DataContextHelper.GetClassifFromUserList<IDepartment>(
                        Docgroup.DocDefaultValues.SendIsnListDep().Value, "IsnNode", true, null,
                        CacheUse.Normal, cancellationToken);
                }
            }

            var checkRightAsSend = false;

            // A new send counts as a send action only if it is created with a SendDate already
            // set.
            if (entityEntry.State == EntityState.Added)
            {
                checkRightAsSend = RefSend.SendDate != null;
            }
            else
            {
                // Deleting a send, or changing its date or type, after it was already sent
                // requires send rights judged on the original values.
                if (entityEntry.State == EntityState.Deleted || entityEntry.AnyFieldsChanged("SendDate", "SendingType"))
                {
                    if (OriginalRefSend.SendDate != null)
                    {
                        await CheckRightsInnerAsync(OriginalRefSend, cancellationToken);
                    }
                }

                // An update counts as a new send action only if it keeps a SendDate and changed
                // SendDate or SendingType.
                checkRightAsSend =
                    entityEntry.State == EntityState.Modified && RefSend.SendDate != null && entityEntry.AnyFieldsChanged("SendDate",
                        "SendingType");
            }

            // Only a purely outer addressee can be exempt: it is exempt when its contact, or its
            // organization's node, is in the rule list. Even then, a delivery differing from the
            // docgroup default brings the check back, and NeedMarkSendDoc gives the final answer.
            if (checkRightAsSend && outerSendingByRule != null && GetAddressee(RefSend) == Addressee.Outer)
            {
                checkRightAsSend = !outerSendingByRule.Any(p => p.IsnContact == RefSend.IsnContact);
                if (checkRightAsSend)
                {
                    var organiz = await DataContextHelper.GetOrganizAsync(RefSend.DueOrganiz, cancellationToken);
                    // GetOrganizAsync may return null, in which case the comparison is against
                    // null IsnOrganiz values.
                    checkRightAsSend = !outerSendingByRule.Any(p => p.IsnOrganiz == organiz?.IsnNode);
                }

                if (!checkRightAsSend)
                {
                    if (Docgroup.DocDefaultValues.SendIsnDelivery() != null)
                    {
                        checkRightAsSend = RefSend.IsnDelivery != Docgroup.DocDefaultValues.SendIsnDelivery().Value;
                    }
                }

                checkRightAsSend = DataContextHelper.RefSendFunctions.NeedMarkSendDoc(RefSend, Docgroup, checkRightAsSend);
            }

            // A purely inner send is exempt when its department Due appears in the rule's
            // department list.
            if (checkRightAsSend && innerSendingByRule != null && GetAddressee(RefSend) == Addressee.Inner)
            {
                checkRightAsSend = !innerSendingByRule.Any(p => p.Due == RefSend.DueDep);
            }

            if (checkRightAsSend)
            {
                await CheckRightsInnerAsync(RefSend, cancellationToken);
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
            {
                // Si se está borrando un ciudadano, salir sin revisión de restricciones ya que el vinculado a una correspondencia no se puede borrar
                return;
            }

            // For example, IsnDoc 1001 gives the key "RefSend.SentOrigsCode_1001". The first
            // instance creates and stores the list, later instances append to the same list
            // object.
            var sentOrigsKey = $"{sentOrigsCode}_{DocRc.IsnDoc}";
            var sentOrigs = new List<long>();
            if (Context.UserData.TryGetValue(sentOrigsKey, out var value))
            {
                sentOrigs = (List<long>)value;
            }
            else
            {
                Context.UserData.Add(sentOrigsKey, sentOrigs);
            }

            // The send's KindDoc must match the parent card's, and DueDep is not allowed to change
            // on an existing send.
            ValidateChildKindDoc(entityEntry, "KindDoc", DocRc.KindDoc);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, "DueDep", true);

            if (entityEntry.State == EntityState.Added)
            {
                // New sends get their key from the "seq_ref_send" sequence here, after rights
                // checks have passed.
                RefSend.IsnRefSend =
                    await DataContextHelper.GetSeqAsync("seq_ref_send", cancellationToken);
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                var addressee = GetAddressee(RefSend);
                // A send with no addressee at all is rejected as an unfilled column.
                if (addressee == Addressee.None)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_NOT_FILLED,
                        SystemErrors.REF_SEND_ADDRESSEE, Resources.RefSend_name));
                }

                // More than one bit set: lists only the filled fields. For Citizen|Outer the
                // message gets the citizen and contact names joined by ", ".
                if (addressee != Addressee.Citizen && addressee != Addressee.Outer && addressee != Addressee.Inner)
                {
                    var strings = new string[3];
                    strings[0] = Resources.RefSend_IsnCitizen_name;
                    strings[1] = Resources.RefSend_Contact_name;
                    strings[2] = Resources.RefSend_DueDep_name;
                    if ((addressee & Addressee.Citizen) != Addressee.Citizen)
                    {
                        strings[0] = null;
                    }

                    if ((addressee & Addressee.Outer) != Addressee.Outer)
                    {
                        strings[1] = null;
                    }

                    if ((addressee & Addressee.Inner) != Addressee.Inner)
                    {
                        strings[2] = null;
                    }

                    throw new InvalidOperationException(string.Format(SystemErrors.REF_SEND_ADDRESSEE_INVALID,
                        string.Join(", ", strings.Where(s => s != null))));
                }

                if (addressee == Addressee.Outer)
                {
                    // A new outer send given only a contact takes its organization from the
                    // contact; an unknown or missing contact fails.
                    if (entityEntry.State == EntityState.Added && string.IsNullOrEmpty(RefSend.DueOrganiz))
                    {
                        if (RefSend.IsnContact == null)
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_CONTACT_NOT_FOUND);
                        }

                        var contact = await DataContextHelper.GetContactAsync(RefSend.IsnContact, cancellationToken);
                        if (contact == null)
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_CONTACT_NOT_FOUND);
                        }

                        RefSend.DueOrganiz = contact.OrganizCl.Due;
                    }
                    else
                    {
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(RefSend, p => p.DueOrganiz);
                    }

                    // Resolves the organization both for existing sends and for the Due just
                    // derived from the contact.
                    var organiz =
                        await DataContextHelper.GetOrganizAsync(RefSend.DueOrganiz, cancellationToken);
                    if (organiz == null)
                    {
                        throw new InvalidOperationException(SystemErrors.REF_SEND_ORGANIZ_CONTACT_NOT_FOUND);
                    }

                    // Organizations with IsNode 0 are rejected with the ORGANIZ_NOT_GROUP error.
                    if (organiz.IsNode == 0)
                    {
                        throw new InvalidOperationException(string.Format(SystemErrors.ORGANIZ_NOT_GROUP,
                            Resources.RefSend_OrganizCl_name,
                            Resources.RefSend_name));
                    }


                    // A new outer send without a contact uses the organization's IsnNode as its
                    // contact.
                    if (entityEntry.State == EntityState.Added && RefSend.IsnContact == null)
                    {
                        RefSend.IsnContact = organiz.IsnNode;
                    }

                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(RefSend, p => p.IsnContact, 0);

                    // The contact must belong to the organization. A contact that does not exist
                    // gets the not-found error; one that exists elsewhere gets the invalid-contact
                    // error.
                    if (organiz.Contacts.All(p => p.IsnContact != RefSend.IsnContact))
                    {
                        if (await DataContextHelper.GetContactAsync(RefSend.IsnContact, cancellationToken) == null)
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_CONTACT_NOT_FOUND);
                        }

                        throw new InvalidOperationException(string.Format(SystemErrors.ORGANIZ_NO_VALID_CONTACT,
                            Resources.RefSend_Contact_name,
                            Resources.RefSend_name, Resources.RefSend_OrganizCl_name));
                    }
                }

                if (entityEntry.State == EntityState.Added)
                {
                    // New sends without a registry code default to 0 when external and -2 when
                    // internal. Internal sends accept only -2, external only 0, -1 or -3.
                    if (RefSend.IsnReestr == null || RefSend.IsnReestr == 0)
                    {
                        RefSend.IsnReestr = string.IsNullOrEmpty(RefSend.DueDep) ? 0 : -2;
                    }

                    if (!string.IsNullOrEmpty(RefSend.DueDep))
                    {
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(RefSend, p => p.IsnReestr, -2);
                    }
                    else
                    {
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(RefSend,
                            p => p.IsnReestr, 0, -1, -3);
                    }
                }
                else
                {
                    // Once IsnReestr is positive, the registry, the send date (compared to the
                    // minute) and the delivery are frozen.
                    if (OriginalRefSend.IsnReestr > 0)
                    {
                        if (RefSend.IsnReestr != OriginalRefSend.IsnReestr)
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_ISN_REESTR_CHANGE);
                        }

                        if (!RefSend.SendDate.EqualToMinutes(OriginalRefSend.SendDate))
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_SEND_DATE_CHANGE);
                        }

                        if (RefSend.IsnDelivery != OriginalRefSend.IsnDelivery)
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_ISN_DELIVERY_CHANGE);
                        }
                    }
                    else if (OriginalRefSend.IsnReestr == -3)
                    {
                        // From -3 the code may only stay -3 or go to 0; 0 with a send date is
                        // refused, and an existing send date may not change.
                        if (RefSend.IsnReestr != OriginalRefSend.IsnReestr && RefSend.IsnReestr != 0)
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_ISN_REESTR_SEV_CHANGE);
                        }

                        if (RefSend.IsnReestr == 0 && RefSend.SendDate != null)
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_ISN_REESTR_HAS_SEND_DATE);
                        }

                        if (!RefSend.SendDate.EqualToMinutes(OriginalRefSend.SendDate))
                        {
                            if (OriginalRefSend.SendDate != null)
                            {
                                throw new InvalidOperationException(SystemErrors.REF_SEND_SEND_DATE_SEV_CHANGE);
                            }
                        }
                    }
                    else
                    {
                        // In every other case, changing the send date resets the code to 0
                        // (external) or -2 (internal) unless the new value is -3.
                        if (!RefSend.SendDate.EqualToMinutes(OriginalRefSend.SendDate))
                        {
                            if (RefSend.IsnReestr != -3)
                            {
                                RefSend.IsnReestr = string.IsNullOrEmpty(RefSend.DueDep) ? 0 : -2;
                            }
                        }
                    }
                }

                if (RefSend.SendDate != null)
                {
                    // Truncation happens after the minute-level comparisons above, so a stored
                    // date differs from the input only below one minute.
                    RefSend.SendDate = RefSend.SendDate.Value.TruncateToMin();
                }

                // Internal sends must have no delivery method; external sends need one as soon as
                // they carry a send date.
                if (!string.IsNullOrEmpty(RefSend.DueDep))
                {
                    if (RefSend.IsnDelivery != null)
                    {
                        throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_FILLED_INVALID,
                            Resources.RefSend_DueDep_name, Resources.RefSend_name));
                    }
                }
                else
                {
                    if (RefSend.SendDate != null)
                    {
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(RefSend,
                            p => p.IsnDelivery);
                    }
                }

                if (!string.IsNullOrEmpty(RefSend.DueDep))
                {
                    if (RefSend.SendDate != null)
                    {
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(RefSend,
                            p => p.FlagOriginal);
                    }

                    // For internal sends FlagOriginal must be 0, 1 or 4, and becomes required once
                    // a send date is set.
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(RefSend, p => p.FlagOriginal, 0, 1,
                        4);
                    // Consists is required for FlagOriginal 1, or for 0 when the docgroup counts
                    // copies. FlagOriginal 1 needs a single part, FlagOriginal 0 needs "a/b". For
                    // example, "2/3" with flag 0 splits into ["2","3"], and "2" must parse as an
                    // original number; flag 1 with "2/3" is rejected.
                    if (RefSend.FlagOriginal == 1 || RefSend.FlagOriginal == 0 &&
                        Docgroup.DocgroupCl.IsCopycount == 1)
                    {
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(RefSend, p => p.Consists);

                        var parts = RefSend.Consists.Split('/');
                        if (parts.Length > 2 || RefSend.FlagOriginal == 1 && parts.Length > 1||
                            RefSend.FlagOriginal == 0 && parts.Length != 2 ||
                            !DocRcInstanceEnumerator.TryParseOrigNum(parts[0], out var origNum, true))
                        {
                            throw new InvalidOperationException(SystemErrors.REF_SEND_CONSISTS_INVALID_FORMAT);
                        }

                        // Collects the original number for a new send, a send without a date, or a
                        // send whose truncated date changed, so ApplyLogicAfterAsync can check it
                        // against the card's specimen list.
                        if (entityEntry.State == EntityState.Added || !RefSend.SendDate.HasValue ||
                            OriginalRefSend.SendDate == null ||
                            OriginalRefSend.SendDate.Value.TruncateToMin() != RefSend.SendDate.Value)
                        {
                            sentOrigs.Add(origNum);
                        }                        
                    }
                    else
                    {
                        // Sends whose flag needs no original number must leave Consists empty.
                        if (!string.IsNullOrEmpty(RefSend.Consists))
                        {
                            throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_FILLED_INVALID,
                                Resources.RefSend_Consists_name, Resources.RefSend_name));
                        }
                    }
                }
                else
                {
                    // External sends must leave FlagOriginal null.
                    if (RefSend.FlagOriginal != null)
                    {
                        throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_FILLED_INVALID,
                            Resources.RefSend_FlagOriginal_name, Resources.RefSend_name));
                    }
                }

                // A new send with no type gets DepToOut when external and DepToDepOut when
                // internal; this matches the Unknown branches of CheckRightsInnerAsync.
                if (entityEntry.State == EntityState.Added && RefSend.SendingType.GetValueOrDefault() == SendingType.Unknown)
                {
                    RefSend.SendingType = string.IsNullOrEmpty(RefSend.DueDep)
                        ? SendingType.DepToOut
                        : SendingType.DepToDepOut;
                }

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(RefSend,
                    p => p.SendingType);

                if (string.IsNullOrEmpty(RefSend.DueDep))
                {
                    // An external send's type may only be changed to DepToOut or CitToOut;
                    // internal sends must always be DepToDepOut.
                    if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged("SendingType"))
                    {
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(RefSend,
                            p => p.SendingType,
                            SendingType.DepToOut, SendingType.CitToOut);
                    }
                }
                else
                {
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(RefSend,
                        p => p.SendingType, SendingType.DepToDepOut);
                }

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(RefSend, p => p.Answer, 0, 1, 2, 3);

                // Internal sends must not name a sending department.
                if (!string.IsNullOrEmpty(RefSend.DueDep) && !string.IsNullOrEmpty(RefSend.DueSendingDep))
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_FILLED_INVALID,
                        Resources.RefSend_DueSendingDep_name, Resources.RefSend_name));
                }
            }
            else
            {
                // Deleting is refused for sends in a positive registry and for sends with code -3.
                if (entityEntry.State == EntityState.Deleted && RefSend.IsnReestr > 0)
                {
                    throw new InvalidOperationException(SystemErrors.REF_SEND_ISN_REESTR_DELETE_INVALID);
                }

                if (entityEntry.State == EntityState.Deleted && RefSend.IsnReestr == -3)
                {
                    throw new InvalidOperationException(SystemErrors.REF_SEND_ISN_REESTR_SEV_DELETE_INVALID);
                }
            }

            // Only the first instance of this document with a real change collects the journal
            // sends. The logic state then moves to StraightPassed so other instances skip this
            // block.
            if (DocRcState != EntityState.Deleted && entityEntry.State.HasAnyChange() &&
                DeloContext.GetLogicState(_refSendToJournalCode, DocRc) == LogicState.NotProcessed)
            {
                var sends = await DataContextHelper.GetCollectionAsync<IDocRc, IRefSend>(DocRc, p => p.RefSends,
                    cancellationToken);
                // Selects, from all sends of the card, internal ones with a send date and
                // FlagOriginal other than 4 that are new or had SendDate changed.
                _refSendToJournal.AddRange(sends.Where(p =>
                {
                    if (!string.IsNullOrEmpty(p.DueDep))
                    {
                        if (p.SendDate.HasValue)
                        {
                            if (p.FlagOriginal != 4)
                            {
                                return DataContext.Entry(p).State == EntityState.Added
                                       || DataContext.Entry(p).State == EntityState.Modified &&
                                       DataContext.Entry(p).AnyFieldsChanged("SendDate");
                            }
                        }
                    }

                    return false;
                }));
                DeloContext.SetLogicState(_refSendToJournalCode, DocRc, LogicState.StraightPassed);
            }

            // Runs the docgroup's mandatory-field rules for the "SND_M" group last, after defaults
            // such as SendingType and IsnReestr are filled.
            await ValidateDocMandatoryRulesAsync(entityEntry, @"SND_M", cancellationToken);
        }

        /// <summary>
        /// Devuelve los contactos de los departamentos destinatarios de las resoluciones enviadas modificadas
        /// </summary>
        private async Task<Dictionary<string, long>> GetRefSendHoleAsync(CancellationToken cancellationToken = default)
        {
            // Scans tracked changed resolutions that carry a send date, and their replies whose
            // Due does not start with "0.". Each department with a contact is added once; the
            // first Due seen wins. CheckBaseEditRightsAsync uses it so a new send to one of these
            // contacts needs no card edit right.
            if (_refSendHole == null)
            {
                _refSendHole = new Dictionary<string, long>();
                var sends = DataContext.ChangeTracker.Get<IResolution>(p => p.State.HasAnyChange());
                foreach (var send in sends)
                {
                    if (send.SendDate != null)
                    {
                        var sends2 = await DataContextHelper.GetCollectionAsync<IResolution, IReply>(
                            send, p => p.Replies, cancellationToken);
                        foreach (var source in sends2.Where(p => !p.Due.StartsWith(@"0.")))
                        {
                            var department = await DataContextHelper.GetDepartmentAsync(source.Due, cancellationToken);
                            if (department.Dep.IsnContact != null && !_refSendHole.ContainsKey(department.Dep.Due))
                            {
                                _refSendHole.Add(department.Dep.Due, department.Dep.IsnContact.Value);
                            }
                        }
                    }
                }
            }

            return _refSendHole;
        }

        /// <summary>
        /// Comprueba derecho de tratamiento sobre el envío de correo
        /// </summary>
        private async Task CheckBaseEditRightsAsync(CancellationToken cancellationToken = default)
        {
            // Also skips when the card is being deleted.
            if (DocRcState == EntityState.Deleted || Context.IsRcSaveModeRegistr())
            {
                // Проставлять передачу можно в режиме RcSaveModeRegistr без редактирования корреспонденции.
                return;
            }

            // The check runs once per card: the state is set before evaluation, so later send
            // instances return here even if this one throws.
            if (DeloContext.GetLogicState(@"RefSend_CheckRightsAsync_CheckBaseEditRight", DocRc) ==
                LogicState.StraightPassed)
            {
                return;
            }

            DeloContext.SetLogicState(@"RefSend_CheckRightsAsync_CheckBaseEditRight", DocRc, LogicState.StraightPassed);

            // View mode "snd.0" needs no edit-right check.
            if (DeloContext.ViewContext.VcMode != null &&
                DeloContext.ViewContext.VcMode.Equals(@"snd.0", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // True when the view mode starts with "snd." and the security service allows reading
            // in that mode.
            var vcModeSnd = DeloContext.ViewContext.VcMode != null && DeloContext.ViewContext.VcMode.StartsWith(@"snd.") && await DocRcSecurityService.VcModeSndCanReadAsync(DeloContext.ViewContext.VcMode, cancellationToken);

            bool result = false;
            var sends2 = DataContext.ChangeTracker.Get<IRefSend>(p => p.State.HasAnyChange());
            foreach (var send in sends2)
            {
                var entryValue = DataContext.Entry(send);
                // A send needs edit rights when it is deleted, or, when modified: in snd mode, any
                // field other than DueSendingDep or IsnContact changed. Otherwise, outside
                // registry save mode, registry or delivery changed without a date change, or any
                // field beyond those three changed; in registry save mode, any field beyond those
                // plus IsnAddress changed. A new send needs them when it is dated without a
                // contact, or its contact is not in the reply map.
                result = entryValue.State == EntityState.Deleted ||
                         entryValue.State == EntityState.Modified &&
                         (vcModeSnd &&
                          entryValue.AnyFieldsChangedExceptOf(new[] { "DueSendingDep", "IsnContact" })
                          ||
                          !vcModeSnd &&
                          (!Context.IsRcSaveModeReestr() &&
                           (entryValue.AnyFieldsChanged(new[] { "IsnReestr", "IsnDelivery" }) &&
                            !entryValue.AnyFieldsChanged(new[] { "SendDate" })
                            || entryValue.AnyFieldsChangedExceptOf(new[]
                            {
                                "IsnReestr", "IsnDelivery", "SendDate"
                            }))
                           ||
                           Context.IsRcSaveModeReestr() &&
                           entryValue.AnyFieldsChangedExceptOf(new[]
                           {
                               "IsnReestr", "IsnDelivery", "SendDate", "IsnAddress"
                           })))
                         ||
                         entryValue.State == EntityState.Added &&
                         (send.SendDate != null && send.IsnContact == null
                          ||
                          send.IsnContact != null &&
                          !(await GetRefSendHoleAsync(cancellationToken))
                              .ContainsValue(send.IsnContact.Value));

                // One send that needs the right is enough, so the scan stops there.
                if (result)
                {
                    break;
                }
            }

            if (!result)
            {
                return;
            }

            // Checked against the card as originally loaded, not as edited.
            if (!await OriginalDocRcSecurityService.CanEditAsync(cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                    CardRightNames.EditRc);
            }
        }

        public override Task ApplyLogicAfterAsync(CancellationToken cancellationToken = default)
        {
            if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
            {
                return Task.CompletedTask;
            }

            // Reads the list that ApplyPostLogicAsync filled for this document; it is absent if no
            // instance ran that step.
            List<long> sentOrigs = null;
            var sentOrigsKey = $"{sentOrigsCode}_{DocRc.IsnDoc}";
            if (Context.UserData.TryGetValue(sentOrigsKey, out var value))
            {
                sentOrigs = (List<long>)value;
            }

            if (sentOrigs != null && sentOrigs.Any())
            {
                // When the specimen string parses, every collected original number must be in it;
                // for example, collected [1,3] with specimens [1,2] reports "3". An unparsable
                // specimen skips the check.
                if (DocRcInstanceEnumerator.TryParseSpecimen(DocRc.Specimen, out var specimenList))
                {
                    var sentOrigsOut = sentOrigs.Where(o => !specimenList.Contains(o)).ToArray();
                    if (sentOrigsOut.Any())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>(@"DOC_RC_SPECIMEN_LIST_INVALID",
                            Resources.RefSend_name, String.Join(",", sentOrigsOut));
                    }
                }
                // The key is removed once a non-empty list has been handled, so later instances of
                // the same document find no list and skip the check.
                Context.UserData.Remove(sentOrigsKey);
            }
            return Task.CompletedTask;
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
            {
                // Si se está borrando un ciudadano, salir sin revisión de restricciones ya que el vinculado a una correspondencia no se puede borrar
                return;
            }

            // Only the instance that collected sends while the state is StraightPassed writes the
            // journal. It saves with CustomArgumentPrjDocSkipLogic and then sets ReversePassed so
            // no other instance repeats it.
            if (_refSendToJournal.Any() &&
                DeloContext.GetLogicState(_refSendToJournalCode, DocRc) == LogicState.StraightPassed)
            {
                var docRcHelperService = DataContextHelper.DocRcHelper(DocRc);
                foreach (var send in _refSendToJournal)
                {
                    await docRcHelperService.AppendJournalAsync(send, cancellationToken);
                }

                await SaveChangesAsync(context =>
                {
                    context.AddArgument(new CustomArgumentPrjDocSkipLogic());
                }, cancellationToken);
                DeloContext.SetLogicState(_refSendToJournalCode, DocRc, LogicState.ReversePassed);
            }

            // This is the entry added in ApplyPreLogicAsync; it is passed on to the export step.
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            await DataContextHelper.RefSendFunctions.SaveExportdataAsync(baseEntry, Context);

            await RcSaveAsync(cancellationToken);
        }
    }
}

/*
 * Fills the project card held in prjRc from an existing document card selected by
 * _regParams.IsnLinkDoc and, when _regParams.IsnResolution is set, from one of that card's
 * resolutions. ExecuteAsync first loads the card and its related rows without change tracking and
 * checks read rights. It then adds a link, a default executor and a dossier, and after that copies
 * fields, addressees, correspondents, visas, signatures, additional attributes, resolution data
 * and files. Each character of _regParams.CopyShablon decides whether one of these parts is
 * copied. Nearly all writes go through _prjRcHelperService, while shared fields of the partial
 * class supply the data context, parameters and user settings.
 */
#nullable enable annotations
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.AppCache.Model;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Briraria.Delo.Platform.Storage.Services.Security;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Методы построения проекта регистрационно-контрользной карточки.
    /// </summary>
    public partial class PrjRcBuilder
    {
        /// <summary>
        /// Построить проекта регистрационно-контрользной карточки.
        /// </summary>
        public async Task ExecuteAsync()
        {
            // The same token is passed to the queries and to most helper calls below; the file
            // copy at the end receives context instead.
            CancellationToken ctx = context.CancellationToken;

            // AsSplitQuery issues separate SQL queries for the included collections. AsNoTracking
            // leaves the card untracked by the context, so assigning lists to it below does not
            // mark it as changed. FirstOrDefaultAsync returns null when no card has this number.
            IDocRc? linkedDocRc = await _dataContext.DocRcs
                .Include(p => p.SecurityCl)
                .Include(p => p.ArRcValue)
                .Include(p => p.DosDocs)
                .Where(p => p.IsnDoc == _regParams.IsnLinkDoc)
                .AsSplitQuery()
                .AsNoTracking()
                .FirstOrDefaultAsync(ctx);
            
            // A missing card ends the build before anything is added to the project.
            if (linkedDocRc == null)
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND", Resources.DocRc_name);
            }

            // The security service is built from the loaded card here, but its read check runs
            // only after the reference lists below have been loaded.
            DocRcSecurityService linkedDocRcSecurity = _dataContextHelperService.DocRcSecurity(linkedDocRc);

            // Rubrics, addressees, correspondents and letters are read by separate untracked
            // queries and set on the card, so the copy steps below work on these lists without
            // further queries.
            linkedDocRc.RefRubrics = await _dataContext
                .RefRubrics
                .Include(x => x.RubricCl)
                .Where(x => x.IsnRefDoc == linkedDocRc.IsnDoc)
                .AsNoTracking()
                .ToListAsync(ctx);

            linkedDocRc.RefSends = await _dataContext
                .RefSends
                .Include(x => x.Contact)
                .Include(x => x.Citizen)
                .Include(x => x.Department)
                .Where(x => x.IsnRefDoc == linkedDocRc.IsnDoc)
                .AsNoTracking()
                .ToListAsync(ctx);

            // Correspondents and letters are matched on IsnDocInp, not on IsnRefDoc as rubrics and
            // addressees are.
            linkedDocRc.RefCorresps = await _dataContext
                .RefCorresps
                .Include(x => x.Contact)
                .Where(x => x.IsnDocInp == linkedDocRc.IsnDoc)
                .AsNoTracking()
                .ToListAsync(ctx);

            linkedDocRc.RefLetters = await _dataContext
                .RefLetters
                .Include(x => x.Citizen)
                .Where(x => x.IsnDocInp == linkedDocRc.IsnDoc)
                .AsNoTracking()
                .ToListAsync(ctx);
            
            // GetVerifyRights is tested with != false, so the check runs when it returns true or
            // null and is skipped only on an explicit false. This method adds nothing to the
            // project before the check passes.
            if (context.GetVerifyRights() != false && await linkedDocRcSecurity.CanReadAsync(ctx) == false)
            {
                throw ErrorHelper.MutationLogicBusinessError<BusinessLogicException>("DOC_RC_NO_READ_RIGHT");
            }

            // sourceRes stays null when no resolution number is passed, and every resolution-based
            // step below tests for this.
            IResolution? sourceRes = null;
            if (_regParams.IsnResolution.HasValue)
            {
                // SingleOrDefaultAsync returns null when nothing matches and throws when more than
                // one resolution has this number.
                sourceRes = await _dataContext
                    .Resolutions
                    .Where(p => p.IsnResolution == _regParams.IsnResolution)
                    .Include(p => p.DocRc)
                    .Include(p => p.ParentResolution)
                    .Include(p => p.Replies)
                    .AsSplitQuery()
                    .AsNoTracking()
                    .SingleOrDefaultAsync(ctx);
                
                if (sourceRes == null)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND", Resources.Resolution_name);
                }

                // The author and the replies' departments are read by their codes (the model links
                // a resolution and a reply to a department by no key).
                sourceRes.AuthorDepartment = await _dataContextHelperService.GetEntityByPrimaryKeyAsync<IDepartment>(sourceRes.Due, ctx);
                // Each reply's department is read by its Due code, one awaited call per reply.
                foreach (IReply reply in sourceRes.Replies)
                {
                    reply.Department = await _dataContextHelperService.GetEntityByPrimaryKeyAsync<IDepartment>(reply.Due, ctx);
                }

                // The resolution check uses the resolution together with its card and follows the
                // same GetVerifyRights rule as the card check.
                ResolutionSecurityService sourceResSecurity = _dataContextHelperService.ResolutionSecurity(sourceRes, sourceRes.DocRc);

                if (context.GetVerifyRights() != false && await sourceResSecurity.CanReadAsync(ctx) == false)
                {
                    throw ErrorHelper.MutationLogicBusinessError<BusinessLogicException>("RESOLUTION_NO_READ_RIGHT");
                }
            }

            // The link to the source card is added only after both read checks, so a refused
            // request leaves the project without a link.
            await _prjRcHelperService.AppendRefLinkAsync(_regParams.IsnCllink, linkedDocRc, _regParams.Transparent, _regParams.TransparentPare, ctx);

            // Unless WithoutMainExec is set, one department that holds the ExecProject right
            // becomes an executor of the project.
            if (!_regParams.WithoutMainExec)
            {
                // Получим текущее подразделение руководства (сессионное).
                IDepartment? ownDepExec = null;
                IEnumerable<IDepartment> managementDeps = await _dataContextHelperService.GetDepartmentsForRightAsync(AbsoluteRightDelo.ExecProject, ctx);

                if (sourceRes != null)
                {
                    // With a resolution, the department whose IsnNode equals that of the
                    // resolution author is preferred. For example, with the right held in
                    // departments of nodes 5 and 9 and the author in node 9, the node 9 department
                    // is chosen.
                    ownDepExec = managementDeps.FirstOrDefault(p => p.IsnNode == sourceRes.AuthorDepartment.IsnNode);
                }

                // Если не получилось определить по подразделению резолюции, получим первый попавшийся вариант.
                if (ownDepExec == null)
                {
                    ownDepExec = managementDeps.FirstOrDefault();
                }

                // Если это подразделение определили, то в проект просто добавим исполнение.
                if (ownDepExec != null)
                {
                    // When no department holds the right, no executor is added and the build goes
                    // on.
                    await _prjRcHelperService.AppendPrjExecAsync(ownDepExec.Due, true, ctx);
                }
            }

            // A dossier is attached only when one dossier entry of the linked card can be picked.
            if (linkedDocRc.DosDocs.Any())
            {
                IDosDoc? linkedDosDoc = null;

                int linkedDocDosDocsCount = linkedDocRc.DosDocs.Count();
                // With several entries and a given IsnDosDoc, Single throws if no entry or more
                // than one entry has that number. With several entries and no IsnDosDoc,
                // linkedDosDoc stays null and no dossier is added.
                if (linkedDocDosDocsCount > 1 && _regParams.IsnDosDoc is not null)
                {
                    linkedDosDoc = linkedDocRc.DosDocs.Single(p => p.IsnDosDoc == _regParams.IsnDosDoc);
                }
                else if (linkedDocDosDocsCount == 1)
                {
                    linkedDosDoc = linkedDocRc.DosDocs.Single();
                }
                
                if (linkedDosDoc is not null)
                {
                    IDossier? linkedDosDocDossier = await _dataContextHelperService.GetEntityFromReferenceAsync(linkedDosDoc, p => p.Dossier, cancellationToken: ctx);
                    // The dossier is added through a helper that checks rights and is passed the
                    // error code OTHER_136.
                    await _prjRcHelperService.AddDosPrjWithRightCheckAsync(linkedDosDocDossier, BusinessErrors.OTHER_136, ctx);
                }
            }

            // Each position of CopyShablon switches one part of the copy. Positions 0 to 14 are
            // read, so the string must have at least 15 characters or indexing throws
            // IndexOutOfRangeException. Position 11 also takes the value 2, and position 12 takes
            // 2 or 3.
            char[] copyShablonChars = _regParams.CopyShablon.ToCharArray();

            if (copyShablonChars[0] == '1')
            {
                // Пометка
                prjRc.Annotat = linkedDocRc.Annotat;
            }

            if (copyShablonChars[1] == '1')
            {
                // Краткое содержание
                prjRc.Consists = linkedDocRc.Consists;
            }

            // The security level is copied only while the card's security classification has
            // Deleted equal to 0.
            if (copyShablonChars[2] == '1' && linkedDocRc.SecurityCl.Deleted == 0)
            {
                // Гриф
                prjRc.Securlevel = linkedDocRc.Securlevel;
            }

            if (copyShablonChars[7] == '1')
            {
                // Комментарии
                prjRc.Note = linkedDocRc.Note;
            }

            // Rubric links whose RubricCl was not loaded are skipped, so the null-forgiving access
            // below cannot meet null.
            if (copyShablonChars[13] == '1')
            {
                // ЭКР
                foreach (var rubric in linkedDocRc.RefRubrics.Where(p => p.RubricCl != null))
                {
                    await _prjRcHelperService.AppendPrjRefRubricAsync(rubric.RubricCl!, ctx);
                }
            }

            // The user's default sending type and delivery are read once and applied to every
            // external addressee and correspondent added below. NotChosen is replaced by ByPost,
            // while a null type stays null because null never equals NotChosen.
            SendingType? duplicateSendingType = _user.UserParms.RsOuterDefaultSendingType();
            long? duplicateSendingDelivery = _user.UserParms.RsOuterDefaultDelivery();

            // Each addressee row is handled by the first non-null of Contact, Citizen and
            // Department, in that order.
            if (copyShablonChars[4] == '1')
            {
                // Корреспонденты адресаты
                foreach (IRefSend rs in linkedDocRc.RefSends)
                {
                    IPrjRefSend? prjSend = null;

                    // Контакт
                    if (rs.Contact != null)
                    {
                        // A deleted contact skips the whole row with continue, so a Citizen or
                        // Department on the same row is not considered.
                        if (rs.Contact.Deleted == 1)
                        {
                            continue;
                        }

                        prjSend = await _prjRcHelperService.AppendPrjRefSendAsync(rs.Contact, ctx);
                        prjSend.SendPerson = rs.SendPerson;
                        // The project's own summary is used here, so when position 1 is set it
                        // carries the linked card's summary, because that copy ran earlier.
                        prjSend.Consists = prjRc.Consists;
                        prjSend.SendingType = duplicateSendingType == SendingType.NotChosen ? SendingType.ByPost : duplicateSendingType;
                        prjSend.IsnDelivery = duplicateSendingDelivery;
                    }
                    // Пользователь системы
                    else if (rs.Citizen != null)
                    {
                        if (rs.Citizen.Deleted == 1)
                        {
                            continue;
                        }

                        prjSend = await _prjRcHelperService.AppendPrjRefSendAsync(rs.Citizen, ctx);
                        prjSend.Consists = prjRc.Consists;
                        prjSend.SendingType = duplicateSendingType == SendingType.NotChosen ? SendingType.ByPost : duplicateSendingType;
                        prjSend.IsnDelivery = duplicateSendingDelivery;
                    }
                    // Внутренний адресат
                    else if (rs.Department != null && rs.Department.Deleted != 1)
                    {
                        prjSend = await _prjRcHelperService.AppendPrjRefSendAsync(rs.Department, ctx);
                    }

                    // Address and e-mail come from the source row for contacts, citizens and
                    // departments alike.
                    if (prjSend is not null)
                    {
                        prjSend.IsnAddress = rs.IsnAddress;
                        prjSend.EAddress = rs.EAddress;
                    }
                }
            }

            DbModel dbModel = await _dataContextHelperService.GetDbModelAsync(ctx);
            // The maximum length of the CorrespSign column, read from the database model, bounds
            // the text copied to SendPerson. With a length of 64, an 80-character sign keeps its
            // first 64 characters.
            int corrSignlLength = Convert.ToInt32(dbModel.GetColumnLengthByTypeAndColumnName(typeof(IRefCorresp), "CorrespSign"));
            if (copyShablonChars[8] == '1')
            {
                // Корреспонденты отправители.

                // Из письма-ответа
                List<IRefCorresp> refCorresps = linkedDocRc.RefCorresps.Where(p => p.Contact!= null).ToList();
                foreach (IRefCorresp refCorresp in refCorresps)
                {
                    IPrjRefSend prjRefSend = await _prjRcHelperService.AppendPrjRefSendAsync(refCorresp.Contact, ctx);
                    prjRefSend.SendingType = duplicateSendingType == SendingType.NotChosen ? SendingType.ByPost : duplicateSendingType;
                    prjRefSend.IsnDelivery = duplicateSendingDelivery;
                    // The sign is copied only when the contact is the organization itself, that is
                    // when IsnContact equals IsnOrganiz. Otherwise SendPerson stays as the helper
                    // left it.
                    if (refCorresp.Contact.IsnContact == refCorresp.Contact.IsnOrganiz)
                    {
                        if (refCorresp.CorrespSign != null)
                        {
                            prjRefSend.SendPerson = refCorresp.CorrespSign.Length > corrSignlLength
                                ? refCorresp.CorrespSign.Substring(0, corrSignlLength)
                                : refCorresp.CorrespSign;
                        }
                    }
                }

                // Из письма входящего
                List<IRefLetter> refLetters = linkedDocRc.RefLetters.Where(p => p.Citizen != null).ToList();
                foreach (IRefLetter refLetter in refLetters)
                {
                    IPrjRefSend prjRefSend = await _prjRcHelperService.AppendPrjRefSendAsync(refLetter.Citizen, ctx);
                    prjRefSend.SendingType = duplicateSendingType == SendingType.NotChosen ? SendingType.ByPost : duplicateSendingType;
                    prjRefSend.IsnDelivery = duplicateSendingDelivery;
                    // Only when the card's KindDoc is 2 is the e-mail taken from the card's
                    // BrirariaIrEMail attribute. A blank value keeps whatever EAddress the helper
                    // set.
                    if (linkedDocRc.KindDoc == 2)
                    {
                        string? email = _dataContextHelperService.GetValueOrDefault<string>(linkedDocRc.ArRcValue!, "BrirariaIrEMail");

                        if (!string.IsNullOrWhiteSpace(email))
                        {
                            prjRefSend.EAddress = email;
                        }
                    }
                }
            }

            if (copyShablonChars[9] == '1')
            {
                // Корреспонденты организаторы.
                List<IRefCorresp> refCorresps = linkedDocRc.RefCorresps.Where(p => p.Contact is { IsOrganiz: 1 }).ToList();
                foreach (IRefCorresp refCorresp in refCorresps)
                {
                    IPrjRefSend prjRefSend = await _prjRcHelperService.AppendPrjRefSendAsync(refCorresp.Contact, ctx);
                    prjRefSend.SendingType = duplicateSendingType == SendingType.NotChosen ? SendingType.ByPost : duplicateSendingType;
                    prjRefSend.IsnDelivery = duplicateSendingDelivery;
                    if (refCorresp.Contact.IsnContact == refCorresp.Contact.IsnOrganiz)
                    {
                        if (refCorresp.CorrespSign != null)
                        {
                            prjRefSend.SendPerson = refCorresp.CorrespSign.Length > corrSignlLength
                                ? refCorresp.CorrespSign.Substring(0, corrSignlLength)
                                : refCorresp.CorrespSign;
                        }
                    }
                }
            }

            // Visas are queried only when position 3 is set and are stored on the untracked card
            // just for this loop.
            if (copyShablonChars[3] == '1')
            {
                // Лист визирования
                List<IRefVisa> refVisas = await _dataContext
                    .RefVisas
                    .Include(x => x.Person)
                    .Where(x => x.IsnDocOut == linkedDocRc.IsnDoc)
                    .AsNoTracking()
                    .ToListAsync(ctx);
                
                linkedDocRc.RefVisas = refVisas;

                foreach (IRefVisa rv in linkedDocRc.RefVisas)
                {
                    // Преобразовывает подписи визы в подпись тех, кто утвердил результаты.
                    if (rv.Person.Deleted != 1)
                    {
                        // Each visa whose person is not marked deleted becomes a signature of kind
                        // FinalPost.
                        await _prjRcHelperService.AppendPrjVisaSignAsync(rv.DuePerson, signKind: VisaSignKind.FinalPost, cancellationToken: ctx);
                    }
                }
            }

            if (copyShablonChars[5] == '1')
            {
                // Листы подписей
                List<IDocSign> docSigns = await _dataContext
                    .DocSigns
                    .Include(x => x.Person)
                    .Where(x => x.IsnDoc == linkedDocRc.IsnDoc)
                    .AsNoTracking()
                    .ToListAsync(ctx);
                
                linkedDocRc.DocSigns = docSigns;

                foreach (IDocSign ds in linkedDocRc.DocSigns)
                {
                    // Преобразовывает подписи визы в подпись тех, кто утвердил результаты.
                    if (ds.Person.Deleted != 1)
                    {
                        // Signatures of the source card become FinalInclude signatures, while
                        // visas above become FinalPost.
                        await _prjRcHelperService.AppendPrjVisaSignAsync(ds.DuePerson, signKind: VisaSignKind.FinalInclude, cancellationToken: ctx);
                    }
                }
            }

            // Additional attributes are copied before the resolution step, which writes its own
            // attribute values afterwards.
            if (copyShablonChars[14] == '1')
            {
                // Допреквизиты
                await _prjRcHelperService.AppendArValuesAsync(linkedDocRc.ArRcValue, ctx);
            }

            // Positions 10, 11 and 12 are only read inside this block, so without IsnResolution
            // they have no effect.
            if (sourceRes != null)
            {
                if (copyShablonChars[10] == '1')
                {
                    // Планируемый срок исполнения
                    prjRc.PlanDate = sourceRes.PlanDate;
                }

                // The author signature needs a non-empty Due and an author department with Deleted
                // equal to 0. Position 11 equal to 1 adds it as FinalInclude, equal to 2 as
                // FinalPost, and any other value adds nothing.
                if (!string.IsNullOrEmpty(sourceRes.Due))
                {
                    // Подписи
                    if (copyShablonChars[11] == '1')
                    {
                        if (sourceRes.AuthorDepartment.Deleted == 0)
                        {
                            // Исполнитель
                            await _prjRcHelperService.AppendPrjVisaSignAsync(sourceRes.AuthorDepartment.Due, signKind: VisaSignKind.FinalInclude, cancellationToken: ctx);
                        }
                    }
                    if (copyShablonChars[11] == '2')
                    {
                        // Ответственный
                        if (sourceRes.AuthorDepartment.Deleted == 0)
                        {
                            await _prjRcHelperService.AppendPrjVisaSignAsync(sourceRes.AuthorDepartment.Due, signKind: VisaSignKind.FinalPost, cancellationToken: ctx);
                        }
                    }
                }

                // Резолюция
                if (copyShablonChars[12] == '1')
                {
                    // With position 12 equal to 1, each reply with Normative equal to 1 becomes an
                    // executor.
                    List<IReply> ispExecReplies = sourceRes.Replies.Where(p => p.Normative == 1).ToList();
                    foreach (IReply reply in ispExecReplies)
                    {
                        await _prjRcHelperService.AppendPrjExecAsync(reply.Due, cancellationToken: ctx);
                    }
                }

                // With position 12 equal to 2, each reply with Exit equal to 1 becomes a FinalPost
                // signer instead.
                if (copyShablonChars[12] == '2')
                {
                    // Подписывает ответственный за исполнение
                    List<IReply> exitExecReplies = sourceRes.Replies.Where(p => p.Exit == 1).ToList();
                    foreach (IReply reply in exitExecReplies)
                    {
                        await _prjRcHelperService.AppendPrjVisaSignAsync(reply.Due, signKind: VisaSignKind.FinalPost, cancellationToken: ctx);
                    }
                }
                
                if (copyShablonChars[12] == '3')
                {
                    // Все - "рассматривают и подписывают"
                    List<IReply> ispExecReplies = sourceRes.Replies.Where(p => p.Normative == 1).ToList();
                    foreach (IReply reply in ispExecReplies)
                    {
                        // With position 12 equal to 3, a normative reply becomes an executor only
                        // when its department has no IsnContact, but it is added as a FinalPost
                        // signer in either case.
                        if (reply.Department.IsnContact == null)
                        {
                            await _prjRcHelperService.AppendPrjExecAsync(reply.Due, cancellationToken: ctx);
                        }
                        await _prjRcHelperService.AppendPrjVisaSignAsync(reply.Due, signKind: VisaSignKind.FinalPost, cancellationToken: ctx);
                    }
                }

                // The resolution returned by FindFirstResolutionAsync for sourceRes supplies the
                // item attributes. When it returns null, they are left untouched.
                IResolution? firstRes = await _prjRcHelperService.FindFirstResolutionAsync(sourceRes, ctx);

                if (firstRes != null)
                {
                    // The project's attribute set must exist before the indexer writes below.
                    _prjRcHelperService.EnsureArPrjValueCreated();

                    // Replies of that resolution are loaded through the helper, and only the first
                    // one with Normative equal to 1 is used.
                    IReply? firstReply = (await _dataContextHelperService.GetCollectionAsync(firstRes, p => p.Replies, ctx))
                        .FirstOrDefault(p => p.Normative == 1);

                    // The principal stays an empty string when there is no such reply, when its
                    // department is not found, or when the department has an IsnContact. Otherwise
                    // it takes the department's Surname.
                    string confirmedSnils = "";
                    if (firstReply != null)
                    {
                        IDepartment? emp = await _dataContextHelperService.GetEntityFromReferenceAsync(firstReply, p => p.Department, ctx);
                        if (emp != null && emp.IsnContact == null)
                        {
                            confirmedSnils = emp.Surname;
                        }
                    }
                    // These three values are written whenever a first resolution is found, even
                    // when the principal is empty.
                    prjRc.ArPrjValue["BrirariaItemNumber"] = firstRes.ItemNumber;
                    prjRc.ArPrjValue["BrirariaItemText"] = firstRes.ResolutionText;
                    prjRc.ArPrjValue["BrirariaItemPrincipal"] = confirmedSnils;
                    if (!string.IsNullOrWhiteSpace(firstRes.Note))
                    {
                        // The clause id is taken from the note only if the note contains the
                        // _clauseId marker and the attribute set already has a
                        // BrirariaItemClauseid entry. Without that entry, nothing is written.
                        if (firstRes.Note.Contains(_clauseId)
                            && _dataContextHelperService.TryGetValue<string>(prjRc.ArPrjValue, "BrirariaItemClauseid", out _))
                        {
                            var matchClause = CLAUSE_ID_MATCH.Match(firstRes.Note);
                            if (matchClause.Success)
                            {
                                // Every occurrence of the marker is removed from the matched text.
                                // If the match is the marker followed by an identifier, only the
                                // identifier is stored. A match made of the marker alone leaves
                                // the attribute as it was.
                                var clauseIdFromNote = matchClause.Value.Replace(_clauseId, string.Empty);
                                if (!string.IsNullOrEmpty(clauseIdFromNote))
                                {
                                    prjRc.ArPrjValue["BrirariaItemClauseid"] = clauseIdFromNote;
                                }

                            }
                        }
                        // The process id follows the same rules, using the _processUUID marker,
                        // PROCESS_UUID_MATCH and the BrirariaProcUuid entry.
                        if (firstRes.Note.Contains(_processUUID)
                            && _dataContextHelperService.TryGetValue<string>(prjRc.ArPrjValue, "BrirariaProcUuid", out _))
                        {
                            var matchProcUuid = PROCESS_UUID_MATCH.Match(firstRes.Note);
                            if (matchProcUuid.Success)
                            {
                                var procUuidFromNote = matchProcUuid.Value.Replace(_processUUID, string.Empty);
                                if (!string.IsNullOrEmpty(procUuidFromNote))
                                {
                                    prjRc.ArPrjValue["BrirariaProcUuid"] = procUuidFromNote;
                                }

                            }
                        }
                    }
                }
            }

            if (copyShablonChars[6] == '1')
            {
                // Files are copied after all other parts, and a null WithoutTempRc counts as
                // false.
                await _prjRcHelperService.CopyRefFilesFromDocRcAsync(linkedDocRc, context, _regParams.WithoutTempRc ?? false);
            }
        }
    }
}

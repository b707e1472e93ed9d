/*
 * Handles reverse journaling, deletion audit records and chunked custom-storage writes for a
 * document registration record (DocRc) within the mutation logic. The two journal methods add
 * CorrespNotify journal entries for departments gathered in _depToJournal or
 * _depToJournalbyForward, and each saves once at the end with a CustomArgumentPrjDocSkipLogic
 * argument. On deletion, WriteDelProtAsync builds an audit comment from the arguments in Context,
 * and GetProtCommentAsync cuts that comment to fit the database column. The after-save hooks
 * detach deleted entries during an inner delete and check file security levels.
 */
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using System;
using Briraria.Delo.Platform.Storage.CustomArguments;
using LazyCache;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Briraria.Platform.Storage;
using DateTimeOffset = System.DateTimeOffset;
using Enumerable = System.Linq.Enumerable;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public partial class DocRcMutationLogic : BaseDocRcMutationLogic
    {
        private async Task ApplyJournalRuleRevereseAsync(CancellationToken cancellationToken = default) {
            // Nothing to do unless departments were queued and the document group defines a
            // journal parameter, whose value is then used to build the instance enumerator.
            if (_depToJournal.Count == 0) return;
            if (Docgroup.DocDefaultValues.JournalParmW() == null) return;
            bool needSave = false;
            var docRcInstanceEnumerator = await DataContextHelper.CreateDocRcInstanceEnumeratorAsync(DocRc, Docgroup.DocDefaultValues.JournalParmW()!.Value, cancellationToken);
            
            // Existing journal rows are read once, untracked, before the loop, so entries appended
            // in the loop are not in this list; Distinct on the queue keeps a department from
            // being appended twice.
            var journals = await DataContext.Journals
                .Where(p => p.IsnDoc == DocRc.IsnDoc)
                .AsNoTracking()
                .ToListAsync(cancellationToken);
            foreach (var due in _depToJournal.Distinct())
            {
                // A department already counts as journaled only by an entry whose RecType is
                // CorrespNotify or below. A later entry does not stop a new one being
                // added.
                var journalsExists = journals.Any(p => p.DueAdresat == due && p.RecType <= JournalRecType.CorrespNotify);
   
                if (journalsExists) continue;

                // needSave makes the method issue one SaveChanges only when at least one entry was
                // appended.
                needSave = true;
                await DocRcHelperService.AppendJournalAsync<IDepartment>(JournalRecType.CorrespNotify, null,
                    docRcInstanceEnumerator, due, false, cancellationToken);
            }

            if (needSave)
                await SaveChangesAsync(context =>
                    {
                        // The skip-logic argument is attached to this save's context.
                        context.AddArgument(new CustomArgumentPrjDocSkipLogic());
                    }, cancellationToken);
        }

        public override Task ApplyLogicAfterAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // During an inner delete triggered from a deleted document, a Deleted entry is
            // detached, so Entity Framework stops tracking it and SaveChanges sends no delete for
            // it.
            if (Context.ContainsKey<CustomArgumentDeleteDocRcFromDocDeletedInner>() && entityEntry.State == EntityState.Deleted)
            {
                entityEntry.State = EntityState.Detached;
            }
            return Task.CompletedTask;
        }
        public override async Task ApplyLogicAfterAsync(CancellationToken cancellationToken = default) {
            await DataContextHelper.RefFileFunctions.CheckFilesSecurlevelAsync(Context, PrjRc, DocRc);
        }

        private async Task WriteDelProtAsync(CancellationToken cancellationToken = default)
        {
            var reason = "";
            if (Context.TryGetValue(out CustomArgumentDocDeleteReason deleteReason)) {
                reason = deleteReason.Reason;
            }
            
            // For an inner delete, the deletion date, the deleting user's SurnamePatron and the
            // document-level reason are appended in quotes after " || ", even when no explicit
            // reason was given.
            if (Context.TryGetValue(out CustomArgumentDeleteDocRcFromDocDeletedInner customArgument)) {
                var docDeleted = customArgument.DocDeleted;
                var userDel = await DataContextHelper.GetEntityFromReferenceAsync(docDeleted, p => p.UserDel, cancellationToken:cancellationToken);
                reason += $" || '{docDeleted.DelDate.ToLocalString("G")}', '{userDel.SurnamePatron}', '{docDeleted.Reason}'";
            }
            var operComment = await GetProtCommentAsync(DocRc.Annotat, reason, cancellationToken);
            // The final comment puts the free number and the document date in short date format
            // before the reason or annotation.
            var protComment = $"{DocRc.FreeNum} от {DocRc.DocDate:d}, {operComment}";
            ProtWrite.Write(DocRc, "D", "D", "D", "BAS", 
                DocRc.IsnDoc, operComment: protComment);
        }
        private async Task<string> GetProtCommentAsync(string? annotat, string reason, CancellationToken cancellationToken = default) {
            // With no reason the annotation is returned as is and no column length is looked up;
            // the annotation is only used in this case.
            if (string.IsNullOrEmpty(reason)) return annotat;
            var operCommentLength = Convert.ToInt32(
                (await DataContextHelper.GetDbModelAsync(cancellationToken)).GetColumnLengthByTypeAndColumnName(
                    typeof(IProt), nameof(IProt.OperComment)));
            // The reason is cut to one character less than the OperComment column length; for a
            // length of 255, a 300-character reason keeps its first 254 characters.
            var reasonSplitted = operCommentLength - 1;
            var short_reason = reason.Length > reasonSplitted ? reason.Substring(0, reasonSplitted) : reason;
            var total_reason = short_reason.Length > operCommentLength ? short_reason.Substring(0, operCommentLength) : short_reason;
            return total_reason;
        }

        private async Task SaveCustomStoragesAsync(string valueId, string value, long ownerKind, string ownerId, CancellationToken cancellationToken = default)
        {
            var valueLength = Convert.ToInt32(
                (await DataContextHelper.GetDbModelAsync(cancellationToken)).GetColumnLengthByTypeAndColumnName(
                    typeof(ICustomStorage), "Value"));
            // The value is split into column-sized chunks, one more than the whole chunks it
            // holds; with a column length of 100, 250 characters give chunks of 100, 100 and 50,
            // and an empty value gives a single empty chunk.
            var newValues = new string[value.Length / valueLength + 1];
            for (var i = 0; i < newValues.Length; i++)
            {
                newValues[i] = value.Substring(i * valueLength, Math.Min(valueLength, value.Length - i * valueLength));
            }

            // All rows stored under this valueId are marked deleted, and that is saved in its own
            // call before the new chunks are written.
            var storages = await DataContext.CustomStorages
                .Where(p => p.ValueId == valueId)
                .AsNoTracking()
                .ToListAsync(cancellationToken);
            if (storages.Count > 0)
            {
                foreach (var storage in storages)
                {
                    DataContext.SetDeletedState(storage);
                }
                await SaveChangesAsync(null, cancellationToken);
            }

            if (newValues.Length != 0)
            {
                var order = 0;
                foreach (var newValue in newValues)
                {
                    // Chunks are written in order, numbered from 1.
                    CustomStorageHelper.AddOrUpdate(DataContext, null, valueId, ++order, newValue, ownerKind, ownerId);
                }
                await SaveChangesAsync(null, cancellationToken);
            }
        }

        private async Task AppendJournalByForwardReverseAsync(CancellationToken cancellationToken = default)
        {
            if (_depToJournalbyForward.Count == 0) return;
            // Either the security service must allow journaling or the context must be in
            // registration save mode.
            if (!await DocRcSecurityService.CanJournalAsync(cancellationToken) && !Context.IsRcSaveModeRegistr()) return;
            var markDocument = User.UserParms.MarkDocument();
            // The && binds first: continue only when MarkDocument is 0, or when it is 2 and the
            // record has a non-empty Specimen.
            if (!(markDocument == 0 || markDocument == 2 && !string.IsNullOrEmpty(DocRc.Specimen))) return;
            var docRcInstanceEnumerator = await DataContextHelper.CreateDocRcInstanceEnumeratorAsync(DocRc, MarkMode.Forward, cancellationToken);
            // The record's Forwards collection is loaded before the loop, after the enumerator is
            // created in Forward mode.
            await DataContextHelper.GetCollectionAsync(DocRc, p => p.Forwards, cancellationToken, false, CacheUse.Normal);
            bool needSave = false;
            // Unlike the other journal method, the queue is not de-duplicated and no existing
            // journal is checked, so every queued entry appends one entry.
            foreach (var due in _depToJournalbyForward)
            {
                var department = await DataContextHelper.GetDepartmentAsync(due, cancellationToken);
                // Here the department's Dep value is passed as the second argument and the due
                // argument is null, the reverse of ApplyJournalRuleRevereseAsync.
                await DocRcHelperService.AppendJournalAsync<IDepartment>(JournalRecType.CorrespNotify, department.Dep,
                    docRcInstanceEnumerator, null, false, cancellationToken);
                needSave = true;
            }

            if (needSave)
                await SaveChangesAsync(context =>
                    {
                        context.AddArgument(new CustomArgumentPrjDocSkipLogic());
                    }, cancellationToken);
        }
    }
}

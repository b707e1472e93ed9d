using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Event;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// The work that the database does for the module: its procedures (model/schema.sql holds the
    /// ones the jobs in the build reach) and the direct protocol entry.
    /// </summary>
    public partial class DataContextHelperService
    {
        private sealed class ProcedureResult
        {
            public string Code { get; set; }

            public string Message { get; set; }
        }

        /// <summary>
        /// The user on whose behalf the database works from now on in this session.
        /// </summary>
        public Task PimpImpersonateAsync(long userId, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select pimp_impersonate({userId})", cancellationToken);

        /// <summary>
        /// Deletes a classifier record in the database: physically, or logically when rows still
        /// refer to it. The code names what was done (del_pfysic, del_logic) or why nothing was.
        /// </summary>
        public async Task<(string Code, string Message)> DeleteClassifAsync(string tableName, string entityId, string outGrid, CancellationToken cancellationToken = default)
        {
            var result = (await DataContext.Database.SqlQuery<ProcedureResult>(
                $"select code as \"Code\", coalesce(message, '') as \"Message\" from delete_classif({tableName}, {entityId}, {outGrid})").ToListAsync(cancellationToken)).Single();
            return (result.Code, result.Message);
        }

        /// <summary>
        /// Joins the second classifier record into the main one in the database.
        /// </summary>
        public async Task<(string messageCode, string message)> JoinClassifAsync(string classifName, long isnMain, long isnSecond, string dueMain, string dueSecond, CancellationToken cancellationToken = default)
        {
            var result = (await DataContext.Database.SqlQuery<ProcedureResult>(
                $"select code as \"Code\", message as \"Message\" from join_classif({classifName}, {isnMain}, {isnSecond}, {dueMain}, {dueSecond})").ToListAsync(cancellationToken)).Single();
            return (result.Code, result.Message);
        }

        public Task PrjSaveAsync(long isnPrj, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select prj_save({isnPrj})", cancellationToken);

        public Task RcSaveAsync(IDocRc docRc, string dueCard, long? cabIsn, string mode, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select rc_save({docRc.IsnDoc}, {dueCard}, {cabIsn}, {mode})", cancellationToken);

        /// <summary>
        /// Recomputes in the database the owner flags (OwnerFlag) of the card's journal rows.
        /// </summary>
        public Task UpdJournalOwnerAsync(long isnDoc, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select upd_journal_owner({isnDoc})", cancellationToken);

        public Task ResolutionSaveAsync(long? isnResolution, long? cabIsn, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select resolution_save({isnResolution}, {cabIsn})", cancellationToken);

        public Task RcDeleteLogicAsync(long isnDoc, string reason, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select rc_delete_logic({isnDoc}, {reason})", cancellationToken);

        public Task RcRestoreLogicAsync(long isnDoc, CancellationToken cancellationToken = default)
            => DataContext.Database.ExecuteSqlAsync($"select rc_restore_logic({isnDoc})", cancellationToken);

        public async Task<bool> PrjVsDateProtectedAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default)
            => (await DataContext.Database.SqlQuery<bool>($"select prj_vs_date_protected({prjVisaSign.IsnPrjVisaSign}) as \"Value\"").ToListAsync(cancellationToken)).Single();

        /// <summary>
        /// Creates the column of an extra attribute on the tables named in the comma-framed list;
        /// 0 when it was created.
        /// </summary>
        public async Task<int> CrArFieldAsync(long isnArDescript, string tables, int mode, CancellationToken cancellationToken = default)
            => (await DataContext.Database.SqlQuery<int>($"select cr_ar_field({isnArDescript}, {tables}, {mode}) as \"Value\"").ToListAsync(cancellationToken)).Single();

        /// <summary>
        /// Drops the columns of an extra attribute; 0 when they were dropped.
        /// </summary>
        public async Task<int> DropArFieldAsync(long isnArDescript, CancellationToken cancellationToken = default)
            => (await DataContext.Database.SqlQuery<int>($"select drop_ar_field({isnArDescript}) as \"Value\"").ToListAsync(cancellationToken)).Single();

        /// <summary>
        /// Runs the statement written for the database in use (SQL Server, PostgreSQL, Oracle). The
        /// values are passed as parameters, except text marked "#@", which is a name put into the
        /// statement as it is.
        /// </summary>
        public Task<int> ExecuteAsync(FormattableString sqlServer, FormattableString postgreSql, FormattableString oracle, CancellationToken cancellationToken = default)
        {
            var provider = DataContext.Database.ProviderName ?? string.Empty;
            var sql = provider.Contains("Npgsql") ? postgreSql : provider.Contains("Oracle") ? oracle : sqlServer;
            var parameters = new List<object>();
            var arguments = sql.GetArguments().Select(p =>
            {
                if (p is string text && text.StartsWith("#@"))
                    return text[2..];
                parameters.Add(p);
                return $"{{{parameters.Count - 1}}}";
            }).ToArray();
            return DataContext.Database.ExecuteSqlRawAsync(string.Format(sql.Format, arguments), parameters, cancellationToken);
        }

        /// <summary>
        /// Ends the database session (server process) with the given id, as a session that was
        /// closed leaves it.
        /// </summary>
        public Task<int> KillDbSessionAsync(int sessionId, CancellationToken cancellationToken = default)
            => ExecuteAsync($"kill {"#@" + sessionId}",
                $"select pg_terminate_backend({sessionId})",
                $"alter system kill session {"#@'" + sessionId + "'"} immediate", cancellationToken);

        /// <summary>
        /// Queues an event of the given kind about an object of a table, written to the event queue
        /// for every subscription when the operation's events are flushed.
        /// </summary>
        public Task AddEvntQueueItemAsync(long kindEvent, string tableName, string objectId, string dueDocgroup, string flags, CancellationToken cancellationToken = default)
        {
            ServiceProvider.GetRequiredService<EvntQueueItemWriter>().Write((FeedEventKind)kindEvent, tableName, flags, () => objectId, dueDocgroup);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes one protocol entry of the operation's user at once, in a save of its own.
        /// </summary>
        public async Task WriteProtAsync(string tableId, string operId, string suboperId, string operDescribe, long? refIsn, string operComment = null, CancellationToken cancellationToken = default)
        {
            var context = Context;
            await SaveScopedChangesAsync(context, (IDataContext dataContext) =>
            {
                var protWrite = dataContext.CreateProtWrite();
                protWrite.Id = Guid.NewGuid();
                protWrite.TableId = tableId;
                protWrite.OperId = operId;
                protWrite.SuboperId = suboperId;
                protWrite.OperDescribe = operDescribe;
                protWrite.RefIsn = refIsn;
                protWrite.UserIsn = User?.UserId;
                protWrite.OperComment = operComment;
                dataContext.SetAddedState(protWrite);
                return Task.CompletedTask;
            });
        }
    }
}

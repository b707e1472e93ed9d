/*
 * Extension helpers over IDataContext that set Entity Framework Core change-tracking states, count
 * stored reference files by storage type, run work inside database transactions, and flag a
 * project's executors. The state setters only change tracker entries, and ReturnPrjExecAsync
 * builds on EnsureTracked, so nothing reaches the database until the caller saves changes.
 * RunUnderTransactionAsync joins an open transaction when one exists and otherwise hands off to
 * RunNewTransactionAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore.Storage;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class DataContextExtensions
    {
        public static T EnsureTracked<T>(this IDataContext dataContext, T entity)
            where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // A detached entity is attached as Modified, so a later save writes every column. An
            // entity that is already tracked keeps its current state, so an Added or Deleted entry
            // is not overwritten. The same instance is returned so calls can be chained.
            var entityEntry = dataContext.Entry(entity);
            if (entityEntry.State == EntityState.Detached)
            {
                entityEntry.State = EntityState.Modified;
            }

            return entity;
        }

        public static void SetAddedState<T>(this IDataContext dataContext, T entity)
            where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var entityEntry = dataContext.Entry(entity);
            entityEntry.State = EntityState.Added;
        }

        public static void SetAddedState<T, TChild>(this IDataContext dataContext, T entity, IEnumerable<TChild> collection)
            where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            var entityEntry = dataContext.Entry(entity);
            entityEntry.State = EntityState.Added;
            // Each child gets its own entry, so children are marked Added whatever their current
            // tracking state.
            foreach (var child in collection)
            {
                dataContext.Entry(child).State = EntityState.Added;
            }
        }

        public static void SetDeletedState<T>(this IDataContext dataContext, T entity)
            where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var entityEntry = dataContext.Entry(entity);
            entityEntry.State = EntityState.Deleted;
        }

        public static bool IsResHardCopy(this IRefFile refFile) => refFile.Category == "EDS Hard Copy";

        public static async Task<IEnumerable<IRefFileCountResult>> RefFileCountAsync(this IDataContext dataContext, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Grouping and counting run in the database. Library-file rows are excluded here
            // because their count comes from LibFilelinks instead.
            var result = await dataContext.RefFiles.Where(p => p.GrStorage != FileContentStorageType.LibraryFile)
                .GroupBy(p => p.GrStorage)
                .Select(p => new RefFileCountResult { GrStorage = p.Key, Count = p.Count()})
                .ToListAsync(cancellationToken);

            var libFileLinksCount = await dataContext.LibFilelinks.CountAsync(cancellationToken);

            // Empty groups never appear in the result, and this keeps the library entry consistent
            // with that. For example, three rows of one storage type and two links give two
            // results: that type with 3 and LibraryFile with 2. With zero links, only the first
            // result is returned.
            if (libFileLinksCount > 0)
            {
                result.Add(new RefFileCountResult
                {
                    GrStorage = FileContentStorageType.LibraryFile,
                    Count = libFileLinksCount,
                });
            }

            return result;
        }

        public static async Task RunUnderTransactionAsync(this IDataContext dataContext, Func<Task> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            // An open transaction belongs to an outer caller, so this path never commits. On
            // failure it rolls back the whole outer transaction before rethrowing, which also
            // undoes work done before this call.
            var currTransaction = dataContext.Database.CurrentTransaction;
            if (currTransaction != null)
            {
                try
                {
                    await action();
                }
                catch
                {
                    await currTransaction.RollbackAsync(cancellationToken);
                    throw;
                }
            }
            else
            {
                await dataContext.RunNewTransactionAsync(action, cancellationToken);
            }
        }

        public static async Task RunNewTransactionAsync(this IDataContext dataContext, Func<Task> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            var esDb = dataContext.Database;
            // The transaction is started inside the provider's execution strategy, because
            // retrying strategies reject user-started transactions otherwise. A retry reruns the
            // entire lambda, including action, so action must be safe to repeat.
            var execStrategy = esDb.CreateExecutionStrategy();
            await execStrategy.ExecuteAsync(async () =>
            {
                IDbContextTransaction tran = null;
                try
                {
                    tran = await esDb.BeginTransactionAsync();
                    try
                    {
                        await action();
                    }
                    catch
                    {
                        await tran.RollbackAsync(cancellationToken);
                        throw;
                    }

                    await tran.CommitAsync(cancellationToken);
                }
                finally
                {
                    // tran stays null if BeginTransactionAsync throws, so disposal is skipped in
                    // that case.
                    if (tran != null)
                    {
                        await tran.DisposeAsync();
                    }
                }
            });

        }

        public static async Task ReturnPrjExecAsync(this IDataContext dataContext, IPrjRc prj, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only a project whose CurrentFlag is 1 is attached and has its two stage fields set.
            // Other projects are left untouched.
            if (prj.CurrentFlag == 1)
            {
                dataContext.EnsureTracked(prj);
                
                prj.PrjStage = 5L;
                prj.IsnPrjStage = 7L;
            }

            // The executors are loaded without tracking, so EnsureTracked below attaches only the
            // ones that are changed, as Modified.
            var prjExecs = await dataContext.PrjExecs
                .Where(p => p.IsnPrj == prj.IsnPrj)
                .Include(p => p.Person)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // These are deferred queries over the in-memory list, so Any and foreach each
            // re-filter it. Setting FolderFlag to 1 inside the loops is harmless, because each
            // item passes the FolderFlag == 0 test before it is yielded.
            var approvedExecutors = prjExecs
                .Where(p => p.FolderFlag == 0 && p.CanManageApproval == 1 && p.Person.Deleted == 0 && p.Person.IsnCabinet.HasValue);

            var mainExecutors = prjExecs
                .Where(p => p.FolderFlag == 0 && p.CanManageExec == 1 && p.Person.Deleted == 0 && p.Person.IsnCabinet.HasValue);

            var simpleExecutors = prjExecs
                .Where(p => p.FolderFlag == 0 && (p.CanWorkWithFiles == 1 || p.CanWorkWithPrj == 1) && p.Person.Deleted == 0 && p.Person.IsnCabinet.HasValue);

            // Only one tier is flagged: approval managers first, then execution managers, then
            // file or project workers. For example, with one approval manager and two execution
            // managers, only the approval manager gets FolderFlag 1.
            if (approvedExecutors.Any())
            {
                foreach (var prjExec in approvedExecutors)
                {
                    dataContext.EnsureTracked(prjExec);
                    prjExec.FolderFlag = 1;
                }
            }
            else if (mainExecutors.Any())
            {
                foreach (var prjExec in mainExecutors)
                {
                    dataContext.EnsureTracked(prjExec);
                    prjExec.FolderFlag = 1;
                }
            }
            else
            {
                foreach (var prjExec in simpleExecutors)
                {
                    dataContext.EnsureTracked(prjExec);
                    prjExec.FolderFlag = 1;
                }
            }
        }
    }
}

/*
 * Checks and side effects for project mutations, built on the document mutation logic. One check
 * requires the project to keep an author executor and an executor who can manage executors. One
 * step grants every flag to author executors. Others copy buffered reference files in a nested
 * mutation and ask for automatic registration. Each guarded step reads and writes a logic state in
 * DeloContext, keyed by a string and PrjRc, so once it has passed, later calls for the same
 * project in that context return at once.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.HandleSources;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#nullable enable
namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public abstract class BasePrjMutationLogic : BasePrjDocMutationLogic
{
    public BasePrjMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context) { }

    protected async Task CheckExecsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // A project being deleted needs no executor check, and a check already recorded for this
        // PrjRc is not repeated.
        if (PrjRcState == EntityState.Deleted || DeloContext.GetLogicState("BasePrjMutationLogic_PrjExecsCheck", PrjRc) != LogicState.None)
            return;

        // While the project itself is being added or updated, only an entry that is a project goes
        // on to the check.
        if (PrjRcState.IsAddOrUpdate() && !(entityEntry.Entity is IPrjRc))
            return;

        // The check runs for a project entry being added or updated, or for an executor entry with
        // any change as HasAnyChange reports it.
        if (entityEntry.State.IsAddOrUpdate() && entityEntry.Entity is IPrjRc ||
            entityEntry.State.HasAnyChange() && entityEntry.Entity is IPrjExec)
        {
            // Executors the change tracker marks Deleted are left out, so the test sees the
            // pending result; at least one remaining executor must have IsAuthor equal to 1.
            if (!(await DataContextHelper.GetCollectionAsync(PrjRc, p => p.PrjExecs, cancellationToken,
                    cacheUse: CacheUse.Normal)).Where(p => DataContext.Entry(p).State != EntityState.Deleted && p.IsAuthor == 1).Any())
            {
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_59", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // The same collection is read again, this time for an executor with CanManageExec
            // equal to 1.
            if (!(await DataContextHelper.GetCollectionAsync(PrjRc, p => p.PrjExecs, cancellationToken,
                    cacheUse: CacheUse.Normal)).Where(p => DataContext.Entry(p).State != EntityState.Deleted && p.CanManageExec == 1).Any())
            {
                throw BusinessErrorLoc<BusinessLogicException>("PRJ_RC_NO_EXEC_CAN_MANAGE_EXEC");
            }

            // The state is set only after both tests pass, so a thrown error leaves it at None and
            // a later call checks again.
            DeloContext.SetLogicState("BasePrjMutationLogic_PrjExecsCheck", PrjRc, LogicState.StraightPassed);
        }
    }

    protected void SetExecs()
    {
        if (DeloContext.GetLogicState("BasePrjMutationLogic_PrjExecsSet", PrjRc) != LogicState.None)
            return;

        // Every tracked executor being added or updated is scanned, not only those of PrjRc, yet
        // the pass is recorded under PrjRc; executors that are not authors keep their flags.
        foreach (IPrjExec prjExec in DataContext.ChangeTracker.Get<IPrjExec>(p => p.State.IsAddOrUpdate()))
        {
            if (prjExec.IsAuthor != 1)
                continue;

            prjExec.CanManageExec = 1;
            prjExec.CanManageProcess = 1;
            prjExec.CanManageEndorse = 1;
            prjExec.CanManageSign = 1;
            prjExec.CanManageApproval = 1;
            prjExec.CanWorkWithPrj = 1;
            prjExec.CanWorkWithFiles = 1;
        }

        DeloContext.SetLogicState("BasePrjMutationLogic_PrjExecsSet", PrjRc, LogicState.StraightPassed);
    }

    protected async Task CopyRefFilesFromBufferAsync(long isnObject, long refFileType, CancellationToken cancellationToken = default)
    {
        // Without a CustomArgumentCopyRefFilesFromBuffer argument in the context nothing is
        // copied.
        if (Context.TryGetValue(out CustomArguments.CustomArgumentCopyRefFilesFromBuffer? arg))
        {
            // The copy runs in its own mutation context, and CustomArgumentPrjDocSkipLogic is
            // passed to that context.
            MutationContext mutationContext = Helpers.MiddlewareHelper.CreateMutationContext(DataContext, User, true, DeloContext.ViewContext,
                extProtOperationType: ExtProtOperationType.Mutation, cancellationToken: cancellationToken);
            mutationContext.AddArgument(new CustomArguments.CustomArgumentPrjDocSkipLogic());
            await MutationHelper.Value.CopyRefFilesFromBuffer(isnObject, refFileType, arg, mutationContext);

            // DataContextHelper is set up again from the outer Context after the nested mutation
            // has used the same DataContext.
            DataContextHelper.Init(Context);
        }
    }

    protected void PrjAutoReg()
    {
        if (DeloContext.GetLogicState("BasePrjMutationLogic_PrjAutoReg", PrjRc) != LogicState.None)
            return;

        // The original project values are used when present, so an AutoReg change made in this
        // mutation does not decide the outcome; only Manual goes on to the request.
        if ((OriginalPrjRc ?? PrjRc).AutoReg != AutoRegType.Manual)
            return;

        // Registration is only requested here, through an argument on Context, for whatever code
        // reads CustomArgumentPrjAutoReg.
        Context.AddArgument(new CustomArguments.CustomArgumentPrjAutoReg { PrjRc = PrjRc });
        DeloContext.SetLogicState("BasePrjMutationLogic_PrjAutoReg", PrjRc, LogicState.ReversePassed);
    }
}

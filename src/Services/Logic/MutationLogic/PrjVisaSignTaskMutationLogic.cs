/*
 * Base logic for process tasks that own one project visa/sign record, creating that record on
 * demand and deleting it. It relies on PrjRc, ProcessTask, ParentTask and ParentDep from the base
 * class, and these must be set before either method is called. The created or loaded record is
 * kept in the PrjVisaSign field, and that field decides whether creation runs at all. Both methods
 * save through SaveChangesAsync with a CustomArgumentLogicFromTask argument added to the context.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public abstract class PrjVisaSignTaskMutationLogic : ProcessTaskMutationLogic
    {
        /// <summary>
        /// Holds the record this instance is working on; null means none has been created or kept
        /// yet.
        /// </summary>
        protected IPrjVisaSign PrjVisaSign;

        public PrjVisaSignTaskMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected async Task PrjVisaSignTaskCheckAndAddPrjVisaSignAsync(VisaSignKind kind, string due,
            long? allowFileChange = 0,
            DateTime? repDate = default,
            long? isnVisaType = default,
            string note = default,
            CancellationToken cancellationToken = default)
        {
            if (PrjVisaSign != null)
            {
                return;
            }

            // Loads the project's existing records, which are used only to compute the next
            // weight.
            var prjVisaSigns = await DataContextHelper.GetCollectionAsync(PrjRc, p => p.PrjVisaSigns, cancellationToken);
            if (PrjVisaSign == null)
            {
                PrjVisaSign = DataContext.CreatePrjVisaSign();
                PrjVisaSign.IsnPrj = PrjRc.IsnPrj;
                PrjVisaSign.PrjRc = PrjRc;
                PrjVisaSign.Kind = kind;
                PrjVisaSign.DuePerson = due;
                // Null when no parent department is set.
                PrjVisaSign.DuePersonParent = ParentDep?.Due;

                PrjVisaSign.WaitFlag = 0;
                PrjVisaSign.TermFlag = 0;
                PrjVisaSign.RepDate = repDate;
                PrjVisaSign.IsnVisaType = isnVisaType;
                PrjVisaSign.RepText = null;
                // Takes the next weight after the highest existing one: weights 1 and 3 give 4,
                // and no records (or only null weights) give 1.
                PrjVisaSign.Weight = (prjVisaSigns.Max(x => x.Weight) ?? 0) + 1;

                // Task note "A" with note "B" gives "A B"; with an empty note it gives "A"; with
                // no task note it gives just note.
                if (!string.IsNullOrEmpty(ProcessTask.Note))
                {
                    PrjVisaSign.Note = ProcessTask.Note + (!string.IsNullOrEmpty(note) ? $" {note}" : "");
                }
                else
                {
                    PrjVisaSign.Note = note;
                }

                // The term flag, second weight, term date and wait flag assigned after this call
                // keep their values whatever this call sets.
                await DataContextHelper.BpmFunctions.SetPrjVisaSignTermFromProcessTaskAsync(PrjVisaSign, ProcessTask, cancellationToken);

                PrjVisaSign.TermFlag = 1;
                PrjVisaSign.WeightSnd = 1;
                PrjVisaSign.TermDate = ProcessTask.PlanDate;
                // The wait flag takes the weight just computed, for example 4.
                PrjVisaSign.WaitFlag = PrjVisaSign.Weight;
                // A signature is signed in person; a visa holds no sign type.
                PrjVisaSign.SignType = kind == VisaSignKind.Sign ? VisaSignSignType.Personal : VisaSignSignType.None;
                PrjVisaSign.ReserveFolderFlag = 0;
                PrjVisaSign.AllowFileChange = allowFileChange ?? 0;

                // When file change is requested and the parent is an endorse or sign task, the
                // parent task's record supplies the flag in place of the argument.
                if (allowFileChange == 1 &&
                    ParentTask is not null)
                {
                    if (ParentTask is IPrjEndorseTask prjEndorseTask)
                    {
                        var parentVisaSign = await DataContextHelper.GetEntityFromReferenceAsync(prjEndorseTask, p => p.PrjVisaSign, cancellationToken);
                        PrjVisaSign.AllowFileChange = parentVisaSign.AllowFileChange;
                    }

                    if (ParentTask is IPrjSignTask prjSignTask)
                    {
                        var parentVisaSign = await DataContextHelper.GetEntityFromReferenceAsync(prjSignTask, p => p.PrjVisaSign, cancellationToken);
                        PrjVisaSign.AllowFileChange = parentVisaSign.AllowFileChange;
                    }
                }

                // The record is marked as added and saved at once, so later logic sees it stored.
                DataContext.SetAddedState(PrjVisaSign);
                await SaveChangesAsync(context => context.AddArgument(new CustomArgumentLogicFromTask()), cancellationToken);
            }
        }

        /// <summary>
        /// Detaches the task (one still stored) from its record before deleting the record, then
        /// forgets the cached reference so a later check-and-add can create a new one.
        /// </summary>
        protected async Task PrjVisaSignTaskDeletePrjVisaSignAsync(IProcessTask processTask, CancellationToken cancellationToken = default)
        {
            // Does nothing when no record is held.
            if (PrjVisaSign != null)
            {
                // The row of a task deleted in this operation is gone, and with it its reference.
                if (Entries.FirstOrDefault(p => p.IsBase)?.State != EntityState.Deleted)
                {
                    // The task must be tracked so that the cleared reference is written by the
                    // save below.
                    DataContext.EnsureTracked(processTask);

                    if (processTask is IPrjEndorseTask endorseTask)
                    {
                        endorseTask.IsnPrjVisaSign = null;
                    }
                    else
                    if (processTask is IPrjSignTask signTask)
                    {
                        signTask.IsnPrjVisaSign = null;
                    }

                    // This save runs before the record is marked deleted, so the stored task no
                    // longer references the record when it is removed.
                    await DataContext.SaveChangesAsync(cancellationToken);
                }
                DataContext.SetDeletedState(PrjVisaSign);

                await SaveChangesAsync(context => context.AddArgument(new CustomArgumentLogicFromTask()), cancellationToken);
                PrjVisaSign = null;
            }
        }
    }
}

/*
 * Runs the follow-up work after a project registration card (IPrjRc) mutation has been saved, then
 * issues further saves for the changes that follow from it. The single tracked IPrjRc entry
 * decides the path. A card flagged for deletion after registration is deleted and nothing else
 * runs. Otherwise the code clears project links, creates the value record, saves the project,
 * releases reserved numbers, marks buffer messages, restores folders, cleans up after deletion and
 * re-checks file categories. Later steps reuse the same DataContext, so each step sees what the
 * earlier saves wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
///     Логика мутаций для <see cref="IPrjRc" />.
/// </summary>
/// <seealso cref="BasePrjMutationLogic" />
public partial class PrjRcMutationLogic : BasePrjMutationLogic
{
    /// <summary>
    /// The steps are ordered: each step either saves through SaveChangesAsync or writes straight to
    /// the database with ExecuteDeleteAsync before the next one runs.
    /// </summary>
    private async Task AfterMutationWithSaveAsync(CancellationToken cancellationToken)
    {
        // Single throws unless exactly one tracked entry holds an IPrjRc, so the mutation must
        // carry one card.
        var mutationEntry = Entries.Single(e => e.Entity is IPrjRc);

        // Runs on both paths, before the deletion check, so buffered reference files are copied
        // even for a card that is deleted right after.
        await CopyRefFilesFromBufferAsync(PrjRc.IsnPrj!.Value, 4L, cancellationToken);

        // When this flag is set, the card is marked deleted and saved, and every other step below
        // is skipped.
        if (_needDelAfterReg)
        {
            DataContext.SetDeletedState(PrjRc);

            await SaveChangesAsync(cancellationToken: cancellationToken);
        }
        else
        {
            if (Context.ContainsKey<CustomArgumentRegisterDocFromPrj>())
            {
                // The links are read without tracking and then explicitly marked deleted, so only
                // these rows change in the save that follows.
                var refLinks = await Queries
                    .RefLinks(PrjRc, DataContext)
                    .AsNoTracking()
                    .ToListAsync(cancellationToken);

                if (refLinks.Any())
                {
                    foreach (var refLink in refLinks) DataContext.SetDeletedState(refLink);

                    // The late-mutation save keeps these link deletions out of the main mutation
                    // pass; it is the registration's own save, so the project at stage 9 lets them
                    // through.
                    await SaveChangesAsync(context => { LateMutation(context); context.SetPrjsDeletingMode(); }, cancellationToken);
                }
            }

            // The value record is created and saved first, before PrjSaveAsync, so it exists when
            // the project itself is saved.
            if (_needToCreateArPrjValue)
            {
                await DataContextHelper.PrjRcHelper(PrjRc).EnsureArPrjValueCreatedWithBaseLogicAsync(cancellationToken);
                await SaveChangesAsync(LateMutation, cancellationToken);
            }

            await PrjSaveAsync(cancellationToken);


            // Both branches below apply only to a newly added card.
            if (mutationEntry.State == EntityState.Added)
            {
                if (_isVersionCreate)
                {
                    // если регистрация из версии - перенумерации не будет. обновляем запись с типом документа
                    await UpdateTablesAsync(cancellationToken);
                }
                else //when renumber RK
                    if (PrjRc.OrderNum > 0)
                {
                    // -1 is the base value the query matches when the template does not number by
                    // organisation; otherwise the department node linked to the current card is
                    // used.
                    var isnNumBase = -1L;
                    if (NumcreationBase.UseOrgNum(Docgroup.DocgroupCl.PrjShablon))
                    {
                        var currentDepartment = await DataContextHelper.GetLinkedOrganizDepForCurrentCardAsync(cancellationToken);
                        isnNumBase = currentDepartment.IsnNode!.Value;
                    }

                    // Deletes the numbering row that matches the card's number directly in the
                    // database, without change tracking. For example, a card with OrderNum 15
                    // removes the row for this docgroup and the card's year whose CurrentNumber is
                    // 15.
                    await DataContext.PrjNumcreations
                        .Where(p => p.IsnDocgroup == _docgroupClDocnumberFlagIsnNode &&
                                    p.YearNumber == PrjRc.PrjDate.Year &&
                                    p.CurrentNumber == PrjRc.OrderNum &&
                                    p.IsnNumBase == isnNumBase)
                        .ExecuteDeleteAsync(cancellationToken);
                }
            }

            // Applies only to a new card registered from a buffer message, and only when the
            // argument names a message.
            if (mutationEntry.State == EntityState.Added && Context.TryGetValue<CustomArgumentRegisterFromBufMessage>(out var registerFromBufMessageArgument))
            {
                //Установить сообщение в буфере в состояние "Зарегистрирован"
                if (registerFromBufMessageArgument.IsnBufMessage != default)
                {
                    var bufMessage =
                        await DataContextHelper
                            .GetEntityByPrimaryKeyAsync<IBufMessage>(
                                registerFromBufMessageArgument.IsnBufMessage,
                                cancellationToken);
                    // The message is attached to the context so that setting StatusMessage to 2 is
                    // written by the next save.
                    DataContext.EnsureTracked(bufMessage);
                    bufMessage.StatusMessage = 2L;
                    await SaveChangesAsync(cancellationToken: cancellationToken);

                    // The new card's key is written back into the argument, so whoever supplied
                    // the argument can read it.
                    registerFromBufMessageArgument.Id = PrjRc.IsnPrj!.Value;
                }
            }

            //А при восстановлении ещё и пересчитаем таблицы
            if (_isRestore)
            {
                // For each executor of the project, the department is looked up from its
                // DuePerson, and a control-folder item is added to that department's cabinet. A
                // single save then follows the loop.
                await UpdateTablesAsync(cancellationToken);

                //и перекладываем в папку "Контроль" подразделений-исполнителей
                var prjExecs = await DataContext.PrjExecs
                    .Where(p => p.IsnPrj == PrjRc.IsnPrj)
                    .AsNoTracking()
                    .ToListAsync(cancellationToken);

                foreach (var prjExec in prjExecs)
                {
                    var departments =
                        await DataContextHelper.GetDepartmentAsync(prjExec.DuePerson, cancellationToken);

                    await MutationHelper.Value.CheckAndAddPrjFolderItemAsync(
                        PrjRc.IsnPrj,
                        prjExec.IsnPrjExec,
                        null,
                        departments.Dep.IsnCabinet,
                        CabinetFolderKind.PrjControl,
                        cancellationToken);
                }

                await SaveChangesAsync(cancellationToken: cancellationToken);
            }


            await ChangeArPrjValueForDocgroupAsync(cancellationToken);

            // Deletion cleanup. Cards with CurrentFlag 0 only get RemoveDataAsync; the other
            // branch also removes the batch and folder links and may return the number.
            if (mutationEntry.State == EntityState.Deleted)
            {
                if (PrjRc.CurrentFlag == 0)
                {
                    await RemoveDataAsync(cancellationToken);
                }
                else
                {
                    // This query also returns the deleted card itself, since it shares its own
                    // IsnPrjBatch.
                    var refLinks = await DataContext.PrjRcs
                        .Where(p => p.IsnPrjBatch == PrjRc.IsnPrjBatch)
                        .ToListAsync(cancellationToken);

                    if (refLinks.Any())
                    {
                        foreach (var refLink in refLinks) DataContext.Remove(refLink);
                        await SaveChangesAsync(LateMutation, cancellationToken);
                    }

                    await RemoveDataAsync(cancellationToken);

                    await DataContext.RefUfolders
                        .Where(p => p.IsnRefDoc == PrjRc.IsnPrj && p.KindDoc == 7)
                        .ExecuteDeleteAsync(cancellationToken);

                    // При удалении документа следует очистить номера документа, чтобы их можно было повторно использовать без пересоздания нумератора.
                    if (Context.ContainsKey<CustomArgumentUseDeletedNumbers>())
                    {
                        if (PrjRc.OrderNum is not null)
                        {
                            // The number is returned only when no other card with CurrentFlag 1 in
                            // the same docgroup and year holds the same OrderNum. A true result
                            // means another card still uses the number.
                            var anyNumbersToRelease = await DataContext.PrjRcs
                                .Where(p => p.CurrentFlag == 1
                                            && p.IsnPrj != PrjRc.IsnPrj
                                            && p.DueDocgroup == PrjRc.DueDocgroup
                                            && p.PrjYear == PrjRc.PrjYear
                                            && p.OrderNum == PrjRc.OrderNum)
                                .AnyAsync(cancellationToken);

                            if (!anyNumbersToRelease)
                                await DataContextHelper.ReturnPrjNumAsync(PrjRc.DueDocgroup, PrjRc.PrjDate.Year,
                                    PrjRc.OrderNum.Value, "R", string.Empty, cancellationToken);
                        }
                    }
                }

                // Observed events name their object as "ISN#" plus the key, so IsnPrj 1234 matches
                // ObjectId "ISN#1234".
                var prjRcId = $"ISN#{PrjRc.IsnPrj}";
                //Удаляем события, где объектом события является данная карточка
                var results = await DataContext.EvntObserveds
                    .Where(e => e.ObjectId == prjRcId)
                    .AsNoTracking()
                    .ToListAsync(cancellationToken);
                if (results.Count > 0)
                {
                    foreach (var values in results) DataContext.SetDeletedState(values);

                    // Saves through DataContext directly, without the late-mutation callback the
                    // other saves pass.
                    await DataContext.SaveChangesAsync(cancellationToken);
                }
            }

            // Runs only when an existing card changes DueDocgroup, because file categories may be
            // limited to certain docgroups.
            if (mutationEntry.State == EntityState.Modified &&
                mutationEntry.AnyFieldsChanged(nameof(PrjRc.DueDocgroup)))
            {
                var refFiles = await DataContextHelper.GetMainRefFileListAsync(
                    PrjRc,
                    nameof(PrjRc.IsnPrj),
                    7L,
                    cancellationToken);

                if (refFiles.Any())
                {
                    foreach (var refFile in refFiles)
                    {
                        if (refFile.IsnFileCategory is not null)
                        {
                            var cache = await DataContextHelper.FileCategoryCachingService.GetOrAddAsync(cancellationToken);
                            // A file's category is cleared only when the cache lists docgroups for
                            // it and none of them matches the new DueDocgroup. Categories absent
                            // from the cache are kept.
                            if (cache.DueDocgroupsByCategory.TryGetValue(refFile.IsnFileCategory.Value, out var dueDocgroups) &&
                                !dueDocgroups.Any(PrjRc.DueDocgroup.HasPhraseIgnoreCase))
                            {
                                DataContext.EnsureTracked(refFile);
                                refFile.IsnFileCategory = null;
                            }
                        }
                    }

                    await DataContext.SaveChangesAsync(cancellationToken);
                }
            }
        }
    }
}

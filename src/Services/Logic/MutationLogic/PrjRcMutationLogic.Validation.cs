/*
 * Validates and normalises one project record (PrjRc) in the change tracker before it is saved,
 * choosing its rules by the entry's state (Added, Modified, Deleted) and by the instance flags
 * _isVersionCreate and _isRestore. It also reads custom arguments from Context. The method both
 * rejects input and writes fields: it fills the new id, the batch and version numbers, the order
 * and free numbers, stage dates, and dates cut to midnight. It also sets the instance fields
 * _needDelAfterReg, _docgroupClDocnumberFlagIsnNode, _needToCreateArPrjValue, _arPrjValueUpdated
 * and SysParms. It calls CheckExecsAsync, CheckPrjSignsAsync, CheckFreeNumIsUniqueAsync,
 * CheckPrjRcCurrentFlag and CheckPrjStage at fixed points. The order of steps matters: numbers are
 * filled in before the FreeNum presence check, and the stage is moved before the signature check.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model.Helpers;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public partial class PrjRcMutationLogic : BasePrjMutationLogic
    {
        /// <summary>
        /// Stops at the first rule that fails, by throwing. Business rules throw
        /// BusinessLogicException with a localised code, and structural rules throw
        /// InvalidOperationException with a SystemErrors text. Any fields already assigned on PrjRc
        /// before the throw stay changed.
        /// </summary>
        private async Task ValidateAsync(EntityEntry entityEntry, CancellationToken cancellationToken)
        {
            // This runs only when registering from a project with checks. _needDelAfterReg is true
            // for stage 8, or for a stage below 7 with DelAfterReg 1. For example, stage 6 with
            // DelAfterReg 1 gives true; stage 7 with DelAfterReg 1 gives false. When it is false,
            // the stage is moved to 9/10 here, before the later stage checks and the signature
            // check see it.
            if (Context.ContainsKey<CustomArgumentRegisterDocFromPrj>()
                && !Context.ContainsKey<CustomArgumentRegisterDocFromPrjWithNoCheck>())
            {
                _needDelAfterReg = PrjRc.PrjStage == 8
                    || (PrjRc.PrjStage < 7 && PrjRc.DelAfterReg == 1);
                if (!_needDelAfterReg)
                {
                    PrjRc.PrjStage = 9;
                    PrjRc.IsnPrjStage = 10;
                }
            }
            // Loaded before the Deleted branch, which reads PrjVersionProtected and
            // PrjBlockDeletedNumbers from it.
            SysParms = await DataContextHelper.GetSysParmsAsync(cancellationToken);

            // The docgroup must be of the Outgoing type and must be a node. These are structural
            // errors, so they throw InvalidOperationException rather than a localised business
            // error.
            if (Docgroup.DocgroupCl.RcType != DocgroupRcType.Outgoing)
            {
                throw new InvalidOperationException(SystemErrors.PRJ_INVALID_DOCGROUP_TYPE);
            }

            if (Docgroup.DocgroupCl.IsNode == 0)
            {
                throw new InvalidOperationException(SystemErrors.DOCGROUP_NOT_NODE);
            }

            // On insert, AutoReg is taken from the docgroup when the docgroup is Hand, null or
            // Auto. For a NomenklSeries docgroup the caller's value is kept, and the checks below
            // then judge it.
            if (entityEntry.State == EntityState.Added)
            {
                if (Docgroup.DocgroupCl.PrjAutoReg == AutoRegType.Hand
                    || Docgroup.DocgroupCl.PrjAutoReg == null)
                {
                    PrjRc.AutoReg = AutoRegType.Hand;
                }

                if (Docgroup.DocgroupCl.PrjAutoReg == AutoRegType.Auto)
                {
                    PrjRc.AutoReg = AutoRegType.Auto;
                }
            }

            // With series numbering on both sides and a docgroup template containing "{3}", a
            // missing IsnNomenkl is rejected.
            if (Docgroup.DocgroupCl.PrjAutoReg == AutoRegType.NomenklSeries && PrjRc.AutoReg == AutoRegType.NomenklSeries && PrjRc.IsnNomenkl == null
                && Docgroup.DocgroupCl.Shablon.Contains("{3}"))
            {
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_19");
            }

            // On update, AutoReg is frozen unless DueDocgroup changed in the same save or the
            // docgroup uses NomenklSeries.
            if (entityEntry.State == EntityState.Modified
                && !entityEntry.AnyFieldsChanged(nameof(PrjRc.DueDocgroup))
                && (Docgroup.DocgroupCl.PrjAutoReg == AutoRegType.Hand || Docgroup.DocgroupCl.PrjAutoReg == null
                    || Docgroup.DocgroupCl.PrjAutoReg == AutoRegType.Auto))
            {
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(PrjRc.AutoReg));
            }

            if (Docgroup.DocgroupCl.PrjNumFlag != 1)
            {
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_71", Docgroup.DocgroupCl.ClassifName);
            }

            // Runs for every state, Deleted included, and before numbering, which later reads
            // PrjExecs to pick the executor.
            await CheckExecsAsync(entityEntry, cancellationToken);

            if (entityEntry.State == EntityState.Added)
            {
                // Under a NomenklSeries docgroup, a new record may not explicitly ask for Hand.
                if (entityEntry.AnyFieldsChanged(nameof(PrjRc.AutoReg))
                    && Docgroup.DocgroupCl.PrjAutoReg == AutoRegType.NomenklSeries
                    && PrjRc.AutoReg == AutoRegType.Hand)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_INVALID_COMPLEX_TYPE",
                        Resources.PrjRc_AutoReg_name, Resources.PrjRc_name,
                        Resources.DocgroupCl_PrjAutoReg_name, Resources.DocgroupCl_name,
                        AutoRegType.NomenklSeries);
                }

                PrjRc.IsnPrj = await DataContextHelper.GetSeqAsync("seq_docprj_rc",
                    cancellationToken);

                var defaultBusinessVersion = PrjRcBusinessVersion.Cls;
                PrjRc.BusinessVersion ??= defaultBusinessVersion;

                // Without a batch the version is 1. With a batch and no version, the next number
                // is the batch's highest version plus 1. For example, versions 1 and 3 give 4; an
                // empty batch gives null, so 0, so 1. A given or computed version already in the
                // batch is rejected with OTHER_14.
                long prjVersion = 1;
                if (PrjRc.IsnPrjBatch != null)
                {
                    if (PrjRc.PrjVersion == null)
                    {
                        prjVersion = (await DataContext.PrjRcs.Where(p => p.IsnPrjBatch == PrjRc.IsnPrjBatch)
                            .Select(p => p.PrjVersion).DefaultIfEmpty().MaxAsync(cancellationToken) ?? 0) + 1;
                    }
                    else
                    {
                        prjVersion = PrjRc.PrjVersion.Value;
                    }

                    if (await DataContext.PrjRcs.AnyAsync(p => p.IsnPrjBatch == PrjRc.IsnPrjBatch && p.PrjVersion == prjVersion, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_14", prjVersion.ToString(), PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }

                // After this, a first version has IsnPrjBatch equal to IsnPrj, which the version-1
                // check on update later requires.
                PrjRc.IsnPrjBatch ??= PrjRc.IsnPrj;

                PrjRc.PrjVersion = prjVersion;
                PrjRc.CurrentFlag = (int)CurrentFlag.Yes;

                // Numbers are assigned only for a new record that is not a version. A new version
                // inherits its numbers from LastPrjRc further down.
                if (!_isVersionCreate)
                {
                    // Stored on the instance; it is the node whose counter supplies and reserves
                    // order numbers.
                    var docgroupClDocnumberFlag = await DataContextHelper.GetDocgroupClWithDocnumberFlagAsync(Docgroup.DocgroupCl, cancellationToken);
                    _docgroupClDocnumberFlagIsnNode = docgroupClDocnumberFlag.IsnNode.Value;

                    // Applies only when the project template uses an order number. If none is
                    // given (null or 0), the next one is taken for that node, the year of PrjDate
                    // and the number base.
                    if (NumcreationBase.UseOrderNum(Docgroup.DocgroupCl.PrjShablon))
                    {
                        if (PrjRc.OrderNum == null || PrjRc.OrderNum == 0)
                        {
                            PrjRc.OrderNum = await DataContextHelper.GetPrjNum2Async(_docgroupClDocnumberFlagIsnNode, PrjRc.PrjDate.Year, await GetIsnNumBaseAsync(cancellationToken), cancellationToken);
                        }
                        else
                        {
                            // A given order number is accepted only if a PrjNumcreations row
                            // reserves the same node, year, number and number base for this
                            // session id. Without a session id, no check is made.
                            string islSid = DataContextHelper.GetBrirariaSessionId();
                            if (!string.IsNullOrEmpty(islSid))
                            {
                                long isnNumBase = await GetIsnNumBaseAsync(cancellationToken);
                                if (!await DataContext.PrjNumcreations.AnyAsync(p => p.IsnDocgroup == _docgroupClDocnumberFlagIsnNode
                                        && p.YearNumber == PrjRc.PrjDate.Year
                                        && p.CurrentNumber == PrjRc.OrderNum
                                        && p.UserId == islSid
                                        && p.IsnNumBase == isnNumBase,
                                        cancellationToken))
                                {
                                    throw BusinessErrorLoc<BusinessLogicException>("NUMCREATION_NOT_RESERVED");
                                }
                            }
                        }
                    }

                    // A free number is built only if the caller left it empty. The executor is the
                    // first PrjExec with a role, DueDocSign 3 and DueDocSignSheet 1. Failing that,
                    // it is the main executor with the lowest ExecNumber. That executor's
                    // department feeds the template.
                    if (string.IsNullOrEmpty(PrjRc.FreeNum))
                    {
                        var execEntity = PrjRc.PrjExecs?.FirstOrDefault(p => p.ExecutorRole != null && p.DueDocSign == 3 && p.DueDocSignSheet == 1) ??
                                      PrjRc.PrjExecs.Where(p => p.IsMain == (int)IsMain.Yes).OrderBy(p => p.ExecNumber).FirstOrDefault();
                        var dep = await DataContextHelper.GetDepartmentAsync(execEntity.DuePerson, cancellationToken);

                        // A fresh calculator is resolved from the container for each call. Its
                        // Unresolved list holds the template parts it could not fill, and any
                        // entry aborts with their names joined by commas.
                        var numberCreator = ServiceProvider.GetRequiredService<NumcreationPrjRcHelperService>();

                        var freeNum = await numberCreator.CalcFreeNumAsync(PrjRc, Docgroup.DocgroupCl, dep.Dep, cancellationToken);

                        if (numberCreator.Unresolved.Any())
                        {
                            throw BusinessErrorLoc<BusinessLogicException>(
                                "FREE_NUM_UNRESOLVED", string.Join(", ", numberCreator.Unresolved.ToArray()));
                        }

                        PrjRc.FreeNum = freeNum;
                    }
                }

                // A new version keeps the batch's order number when the caller did not set one.
                if (_isVersionCreate)
                {
                    if (PrjRc.OrderNum == null)
                    {
                        PrjRc.OrderNum = LastPrjRc.OrderNum;
                    }

                    // The registration numbers are the batch's, kept as the free number is.
                    PrjRc.PrjDocNum ??= LastPrjRc.PrjDocNum;
                    PrjRc.PrjDocIsnNum ??= LastPrjRc.PrjDocIsnNum;
                    PrjRc.PrjInnerNum ??= LastPrjRc.PrjInnerNum;
                }

                // A version's free number falls back to the last version's, so it passes the
                // presence check below.
                if (_isVersionCreate && string.IsNullOrEmpty(PrjRc.FreeNum))
                {
                    PrjRc.FreeNum = LastPrjRc.FreeNum;
                }

                // Search and sort forms are derived from the final FreeNum, so this runs after
                // every path above that may set it.
                PrjRc.EDocument ??= 0;
                PrjRc.FreeNumSearch = PrjRc.FreeNum?.ToUpper();
                PrjRc.FreeNumSort = NumcreationBase.GetFreeNumSort(PrjRc.FreeNum);
            }

            // PrjYear is taken before PrjDate is cut to midnight further down; the year is the
            // same either way.
            if (entityEntry.State.IsAddOrUpdate())
            {
                PrjRc.PrjYear = PrjRc.PrjDate.Year;
                // Setting or changing the nomenclature is refused when the record already has a
                // DosPrj reference.
                if (entityEntry.IsAddedOrAnyFieldsChanged(nameof(PrjRc.IsnNomenkl)) && PrjRc.IsnNomenkl != null)
                {
                    var dosPrj = await DataContextHelper.GetEntityFromReferenceAsync(PrjRc, p => p.DosPrj, cancellationToken);
                    if (dosPrj != null)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_132");
                    }
                }
            }

            if (_isRestore)
            {
                // A restored record takes the next free version in its batch if it has none. It
                // becomes the current record and gets a fresh insert user and a database-clock
                // time.
                PrjRc.PrjVersion ??= (await DataContext.PrjRcs
                    .Where(p => p.IsnPrjBatch == PrjRc.IsnPrjBatch)
                    .Select(p => p.PrjVersion).DefaultIfEmpty().MaxAsync(cancellationToken) ?? 0) + 1;
                PrjRc.CurrentFlag = (int)CurrentFlag.Yes;
                PrjRc.InsWho = UserId;
                PrjRc.InsDate = await DbDateTime.UtcNowAsync(cancellationToken);
            }

            // Signatures are checked when registering with checks, or when a stage field changed
            // and the stage is 7 or more. The stage set to 9 at the top counts as a change here.
            if ((Context.ContainsKey<CustomArgumentRegisterDocFromPrj>()
                    && !Context.ContainsKey<CustomArgumentRegisterDocFromPrjWithNoCheck>())
                || (entityEntry.AnyFieldsChanged(nameof(PrjRc.PrjStage), nameof(PrjRc.IsnPrjStage))
                    && PrjRc.PrjStage >= 7))
            {
                await CheckPrjSignsAsync(PrjRc, cancellationToken);
            }

            // ToRegDate changes only when a stage field changed: it is stamped for 7 or 8 and
            // cleared for any other stage.
            if (entityEntry.AnyFieldsChanged(nameof(PrjRc.PrjStage), nameof(PrjRc.IsnPrjStage)))
            {
                if (PrjRc.PrjStage == 7 || PrjRc.PrjStage == 8)
                {
                    PrjRc.ToRegDate = await DbDateTime.UtcNowAsync(cancellationToken);
                }
                else
                {
                    PrjRc.ToRegDate = null;
                }
            }

            // Versions share the batch's free number, so uniqueness is checked only for a new
            // record that is not a version.
            if (entityEntry.State == EntityState.Added && !_isVersionCreate)
            {
                await CheckFreeNumIsUniqueAsync(cancellationToken);
            }

            // For business-process records, creating or restoring a version is blocked while a
            // process instance runs for this id, or when the last version's IsnPrjStage is 9 or
            // 10. The message code depends on which of the two operations is under way.
            if (_isVersionCreate || _isRestore)
            {
                if (PrjRc.BusinessVersion == PrjRcBusinessVersion.Bp)
                {
                    if (await DataContextHelper.BpmFunctions.IsBpmInstanceLaunchedAsync(PrjRc.IsnPrj.Value, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>(
                            _isVersionCreate ? "OTHER_9" : "OTHER_22", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }

                    if (LastPrjRc.IsnPrjStage == 9 || LastPrjRc.IsnPrjStage == 10)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>(
                            _isVersionCreate ? "OTHER_21" : "OTHER_24", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }
            }

            if (entityEntry.State == EntityState.Modified && !_isRestore)
            {
                // Changing the free or order number is refused from stage 8 up and on non-current
                // versions, and both must stay filled. Uniqueness is rechecked only when FreeNum
                // itself changed.
                if (entityEntry.AnyFieldsChanged(nameof(PrjRc.FreeNum), nameof(PrjRc.OrderNum)))
                {
                    if (PrjRc.PrjStage >= 8)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_51");
                    }

                    if (PrjRc.CurrentFlag == (int)CurrentFlag.No)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_98");
                    }

                    if (string.IsNullOrEmpty(PrjRc.FreeNum) || PrjRc.OrderNum == null)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_52");
                    }

                    if (entityEntry.AnyFieldsChanged(nameof(PrjRc.FreeNum)))
                    {
                        await CheckFreeNumIsUniqueAsync(cancellationToken);
                    }
                }

                // The docgroup may change only on the current version, and not while a process
                // instance runs for a business-process record.
                if (entityEntry.AnyFieldsChanged(nameof(PrjRc.DueDocgroup)))
                {
                    if (PrjRc.CurrentFlag == (int)CurrentFlag.No)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_47");
                    }

                    if (PrjRc.BusinessVersion == PrjRcBusinessVersion.Bp
                        && await DataContextHelper.BpmFunctions.IsBpmInstanceLaunchedAsync(PrjRc.IsnPrj.Value, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_36");
                    }
                }
            }

            // Catches an empty or whitespace free number on any insert or update after all the
            // fill paths above.
            if (entityEntry.State.IsAddOrUpdate() && string.IsNullOrWhiteSpace(PrjRc.FreeNum))
            {
                throw BusinessErrorLoc<BusinessLogicException>("PRJ_RC_FREE_NUM_IS_NULL");
            }

            if (entityEntry.State == EntityState.Deleted)
            {
                // The current record cannot be deleted through DeleteVersion. It cannot be deleted
                // at a stage at or above the docgroup's ProtectDelPrjStatus, unless the stage is 9
                // or the inner-delete argument is set. For example, a limit of 5 with stage 6
                // gives OTHER_13. A running process instance also blocks it.
                if (PrjRc.CurrentFlag == 1)
                {
                    if (Context.ContainsKey<CustomArgumentDeleteVersion>())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_2", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }

                    if (PrjRc.PrjStage != 9 && !Context.ContainsKey<CustomArgumentDeletePrjRcInner>()
                        && PrjRc.PrjStage >= Docgroup.DocgroupCl.ProtectDelPrjStatus)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_13", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }

                    if (PrjRc.BusinessVersion == PrjRcBusinessVersion.Bp
                        && await DataContextHelper.BpmFunctions.IsBpmInstanceLaunchedAsync(PrjRc.IsnPrj.Value, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_26", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }
                else if (!Context.ContainsKey<CustomArgumentPrjDeleteVersions>() && SysParms.PrjVersionProtected())
                {
                    if (await DataContext.PrjVisaSigns.Where(p => p.IsnPrj == PrjRc.IsnPrj
                        && p.RepDate != null).AnyAsync(cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_1", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }

                // Deleting the current record while reusing deleted numbers is refused when the
                // system parameter blocks deleted numbers.
                if (PrjRc.CurrentFlag == 1 && Context.ContainsKey<CustomArgumentUseDeletedNumbers>()
                    && SysParms.PrjBlockDeletedNumbers())
                {
                    throw new InvalidOperationException(SystemErrors.PRJ_BLOCK_DELETED_NUMBERS);
                }
            }

            // Stages range from 1 to 9. Stage 9 cannot be inserted, and an update may raise a
            // stage below 9 to 9 only under the register-from-project argument.
            if (PrjRc.PrjStage > 9 || PrjRc.PrjStage < 1)
            {
                throw new InvalidOperationException(SystemErrors.PRJ_INVALID_STAGE);
            }
            if (PrjRc.PrjStage == 9 && entityEntry.State == EntityState.Added)
            {
                throw new InvalidOperationException(SystemErrors.PRJ_INVALID_STAGE_REGISTER);
            }
            else if (PrjRc.PrjStage == 9
                && !Context.ContainsKey<CustomArgumentRegisterDocFromPrj>()
                && entityEntry.State == EntityState.Modified
                && OriginalPrjRc.PrjStage < 9)
            {
                throw new InvalidOperationException(SystemErrors.PRJ_STAGE_MODIFIED_TO_REGISTER);
            }

            // IsnPrjStage 11 is refused on insert.
            if (PrjRc.IsnPrjStage == 11 && entityEntry.State == EntityState.Added)
            {
                throw new InvalidOperationException(SystemErrors.PRJ_INVALID_STAGE_CANCELED);
            }
            // EDocument is frozen once the stage is above 4.
            if (entityEntry.State == EntityState.Modified
                && entityEntry.AnyFieldsChanged(nameof(PrjRc.EDocument)) && PrjRc.PrjStage > 4)
            {
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_123");
            }

            // These two checks run for every state, after this method has finished setting the
            // stage and the flags.
            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);
            if (entityEntry.State == EntityState.Modified)
            {
                // The batch id never changes. The version changes only on restore, which may
                // assign it above. A version-1 record must be its own batch.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(PrjRc.IsnPrjBatch));
                if (!_isRestore)
                {
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(PrjRc.PrjVersion));
                }
                if (PrjRc.PrjVersion == 1 && PrjRc.IsnPrjBatch != PrjRc.IsnPrj)
                {
                    throw new InvalidOperationException(SystemErrors.PRJ_ISN_PRJ_BATCH_ISN_PRJ_NOT_EQUAL);
                }
            }

            if (_isVersionCreate)
            {
                // A new version must be numbered above the last one. If the last version's
                // IsnPrjStage is 9 or more, the error names that stage, taken from the cached
                // stage classifier by IsnLclassif.
                if (PrjRc.PrjVersion <= LastPrjRc.PrjVersion)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("PRJ_RC_PRJ_VERSION_GREATER");
                }
                if (LastPrjRc.IsnPrjStage >= 9)
                {
                    var stages = await Cache.GetOrCreateTableAsync<IPrjStageCl>(cancellationToken);
                    throw BusinessErrorLoc<BusinessLogicException>("PRJ_RC_NO_CREATE_VERSION_STATUS",
                        stages.First(p => p.IsnLclassif == LastPrjRc.IsnPrjStage).ClassifName);
                }
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                // Dates are cut to midnight before PlanDate is compared. For example, PrjDate 10th
                // 15:00 and PlanDate 10th 09:00 both become the 10th and pass. A PlanDate of the
                // 9th is rejected with OTHER_17.
                PrjRc.IsnDocvid ??= 0;
                if (PrjRc.PrjDate.TimeOfDay != TimeSpan.Zero)
                {
                    PrjRc.PrjDate = PrjRc.PrjDate.Date;
                }
                if (PrjRc.PlanDate != null)
                {
                    if (PrjRc.PlanDate.Value.TimeOfDay != TimeSpan.Zero)
                    {
                        PrjRc.PlanDate = PrjRc.PlanDate.Value.Date;
                    }
                    if (PrjRc.PlanDate < PrjRc.PrjDate)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_17");
                    }
                }
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(entityEntry, nameof(PrjRc.AutoReg));

                // NomenklSeries needs a NomenklSeries docgroup. On insert it is checked for a
                // first record, or when the value differs from the last version's; on update it is
                // checked when AutoReg changed.
                if ((entityEntry.State == EntityState.Added
                        && (LastPrjRc == null || LastPrjRc == PrjRc || PrjRc.AutoReg != LastPrjRc.AutoReg))
                    || (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(PrjRc.AutoReg))))
                {
                    if (PrjRc.AutoReg == AutoRegType.NomenklSeries && Docgroup.DocgroupCl.PrjAutoReg != AutoRegType.NomenklSeries)
                    {
                        throw new InvalidOperationException(SystemErrors.PRJ_DOCGROUP_INVALID_AUTO_REG);
                    }
                }

                // These three flags are checked against the values 0 and 1 passed here.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjRc, long?>(
                    PrjRc.ApplySignEds,
                    nameof(PrjRc.ApplySignEds),
                    0,
                    1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjRc, long?>(
                    PrjRc.DelAfterReg,
                    nameof(PrjRc.DelAfterReg),
                    0,
                    1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IPrjRc, long?>(
                    PrjRc.EDocument,
                    nameof(PrjRc.EDocument),
                    0,
                    1);

                var helper = DataContextHelper.PrjRcHelper(PrjRc);
                // On insert, every mandatory rule is checked except those named in the skip
                // argument, compared without regard to case. A missing ArPrjValue that the
                // docgroup requires is only flagged here, for later creation.
                if (entityEntry.State == EntityState.Added)
                {
                    var skipableRules = Array.Empty<string>();
                    if (Context.TryGetValue<CustomArgumentSkipMandatoryRules>(out var skipArgument))
                    {
                        skipableRules = skipArgument.rulesToSkip;
                    }
                    await helper.ValidateMandatoryRulesAsync(
                        PrjDefaultValuesExtensions.AllMandatoryRules.Except(skipableRules, StringComparer.OrdinalIgnoreCase),
                        cancellationToken);
                    if (PrjRc.ArPrjValue == null && ArValueHelperService.CheckArMandatory<IArPrjValue>(Docgroup))
                    {
                        _needToCreateArPrjValue = true;
                    }
                }
                else if (entityEntry.State == EntityState.Modified)
                {
                    // On update, only these four rules are checked by default.
                    IEnumerable<string> mandatoryToCheck = new HashSet<string> { "ANNOTAT_M", "CONSISTS_M", "TERM_EXEC_M", "FREE_NUM_M" };
                    // если докгруппа, то изменилась обязательность рабочих реквизитов
                    if (entityEntry.AnyFieldsChanged(nameof(PrjRc.DueDocgroup)))
                    {
                        mandatoryToCheck = PrjDefaultValuesExtensions.AllMandatoryRules;
                        // The attribute values count as updated when a tracked IArPrjValue for
                        // this id is Modified, or when both an Added one and a Deleted one exist.
                        _arPrjValueUpdated = DataContext.ChangeTracker.Get<IArPrjValue>(p => p.State == EntityState.Modified)
                            .Where(p => p.IsnPrj == PrjRc.IsnPrj).Any();
                        if (!_arPrjValueUpdated)
                        {
                            _arPrjValueUpdated = DataContext.ChangeTracker.Get<IArPrjValue>(p => p.State == EntityState.Added)
                            .Where(p => p.IsnPrj == PrjRc.IsnPrj).Any()
                                && DataContext.ChangeTracker.Get<IArPrjValue>(p => p.State == EntityState.Deleted)
                            .Where(p => p.IsnPrj == PrjRc.IsnPrj).Any();
                        }
                    }
                    var skipableRules = Array.Empty<string>();
                    if (Context.TryGetValue<CustomArgumentSkipMandatoryRules>(out var skipArgument))
                    {
                        skipableRules = skipArgument.rulesToSkip;
                    }
                    await helper.ValidateMandatoryRulesAsync(
                        mandatoryToCheck.Except(skipableRules, StringComparer.OrdinalIgnoreCase),
                        cancellationToken);
                }

                // Under the auto-send argument, a series-numbered record below stage 7 is promoted
                // when it has a visa/sign row with both route ids -1 and no row has AssistFlag 1.
                // It switches to Auto, stage 8 when DelAfterReg is 1 and otherwise 7, with
                // IsnPrjStage 9. This runs after the stage checks above.
                if (Context.ContainsKey<CustomArgumentSendRegisterIfAutoRegPrj>()
                    && PrjRc.AutoReg == AutoRegType.NomenklSeries
                    && PrjRc.PrjStage < 7)
                {
                    var prjVisaSigns = await DataContextHelper.GetCollectionAsync(
                        PrjRc, p => p.PrjVisaSigns, cancellationToken);
                    if (prjVisaSigns.Any(p => p.IsnVisaRoute == -1 && p.IsnSignRoute == -1))
                    {
                        if (!prjVisaSigns.Any(p => p.AssistFlag == 1))
                        {
                            PrjRc.AutoReg = AutoRegType.Auto;
                            PrjRc.PrjStage = PrjRc.DelAfterReg == 1 ? 8 : 7;
                            PrjRc.IsnPrjStage = 9;
                        }
                    }
                }
            }
        }
    }
}

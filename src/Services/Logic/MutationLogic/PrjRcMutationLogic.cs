/*
 * Applies the business rules for saving a project record (IPrjRc) and its versions within a batch.
 * Before the save, ApplyPreLogicAsync decides whether the change is a new record or a version,
 * loads the document group, checks rights and assigns the registration number. After validation,
 * ApplyPostLogicAsync stores the text and extra files through the Tolk and file-storage helpers.
 * After the save, ApplyLogicReverseAsync clears the current flag on the other records of the
 * batch. The pre-step loads Docgroup, which the numbering, the rights error messages and the
 * archive helpers then read, and the version-create and restore flags turn numbering off and
 * change which rights are demanded.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Middlewares;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public partial class PrjRcMutationLogic : BasePrjMutationLogic
    {
        /// <summary>
        /// The batch's counterpart record, used as the subject of the rights checks when set;
        /// UpdateTablesAsync dereferences it, so that path needs it non-null.
        /// </summary>
        protected IPrjRc? LastPrjRc;
        /// <summary>
        /// Assigned in ApplyPreLogicAsync from PrjRc.DueDocgroup; until then it holds null despite
        /// the non-nullable type.
        /// </summary>
        protected Docgroup Docgroup = null!;

        /// <summary>
        /// Org node of the card's linked department, read in ApplyPreLogicAsync; the value -1 makes
        /// the UserOrgNum numbering use the current user's org unit instead.
        /// </summary>
        private long _docgroupClDocnumberFlagIsnNode;
        /// <summary>
        /// When set, ApplyPreLogicAsync skips numbering, CheckRightsAsync demands read and work
        /// rights instead of the AddProject right, and ApplyPostLogicAsync links newly added files.
        /// </summary>
        private bool _isVersionCreate;
        /// <summary>
        /// Has the same effects as _isVersionCreate on numbering and rights, and also makes
        /// CheckRightsAsync take the add branch for a record that is not Added.
        /// </summary>
        private bool _isRestore;
        /// <summary>
        /// Set when an archive value row is added, so that the cache count is refreshed once after
        /// the loop.
        /// </summary>
        private bool _arPrjValueUpdated;
        private bool _needToCreateArPrjValue;
        private bool _needDelAfterReg;

        public PrjRcMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <summary>
        /// Runs only when the docgroup's PrjTestUniqFlag is 1. Rows of the same batch are excluded,
        /// so versions of one draft may share FreeNum, but any other batch with the same number,
        /// year and docgroup raises OTHER_20.
        /// </summary>
        private async Task CheckFreeNumIsUniqueAsync(CancellationToken cancellationToken = default)
        {
            // Документ с таким номером уже есть
            if ((Docgroup.DocgroupCl.PrjTestUniqFlag == 1) &&
                await DataContext.PrjRcs.Where(p =>
                        (p.FreeNum == PrjRc.FreeNum) && (p.IsnPrjBatch != PrjRc.IsnPrjBatch) && (p.PrjYear == PrjRc.PrjYear) &&
                        (p.DueDocgroup == PrjRc.DueDocgroup))
                    .AnyAsync(cancellationToken))
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_20", PrjRc.FreeNum);
        }

        private async Task UpdateTablesAsync(CancellationToken cancellationToken = default)
        {
            // Only a New business version retires the previous record; a Version leaves the links
            // alone.
            if (PrjRc.BusinessVersion != PrjRcBusinessVersion.New)
                return;

            // The previous record is attached so that clearing its flag is saved with the ufolder
            // changes below.
            DataContext.EnsureTracked(LastPrjRc);
            LastPrjRc.CurrentFlag = 0;

            // Ufolder rows of kind 7 that point at the old IsnPrj are repointed to the new record
            // and saved, so the filing follows the current record.
            var list = await DataContext.RefUfolders
                .Where(p => p.IsnRefDoc == LastPrjRc.IsnPrj && p.KindDoc == 7)
                .ToListAsync(cancellationToken);
            
            if (list.Any())
            {
                foreach (var refUfolder in list)
                {
                    refUfolder.IsnRefDoc = PrjRc.IsnPrj;
                }
                
                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
            
            // ExecuteDeleteAsync runs directly in the database without the change tracker, and
            // removes kind 7 links in both directions that involve the old IsnPrj.
            await DataContext.RefLinks
                .Where(p => p.IsnRefDoc == LastPrjRc.IsnPrj && p.KindDoc == 7)
                .ExecuteDeleteAsync(cancellationToken);

            await DataContext.RefLinks
                .Where(p => p.IsnLinkedDoc == LastPrjRc.IsnPrj && p.KindLinkedDoc == 7)
                .ExecuteDeleteAsync(cancellationToken);
        }

        private async Task RemoveDataAsync(CancellationToken cancellationToken = default)
        {
            // Versions keep their BPM process tasks; every other business version deletes them.
            if (PrjRc.BusinessVersion == PrjRcBusinessVersion.Version)
                return;
            
            await DataContextHelper.BpmFunctions.DeletePrjRcProcessTasksAsync(PrjRc, GetMutationContext(cancellationToken));
        }

        /// <summary>
        /// Builds a per-batch key; for batch 15 this gives "PrjRcMutationLogic.LastPrjRc.15", and a
        /// null batch leaves the key ending in a dot.
        /// </summary>
        private static string LastPrjRcKey(long? isnPrjBatch) => $"{nameof(PrjRcMutationLogic)}.{nameof(LastPrjRc)}.{isnPrjBatch}";

        /// <summary>
        /// Returns the other record of the same batch whose current flag is the opposite of prjRc's
        /// (0 for 1, 1 for 0). A null flag on prjRc matches nothing, so the result is null.
        /// </summary>
        public static async Task<IPrjRc?> GetLastPrjRcAsync(IPrjRc prjRc, IDataContext dataContext, DeloContext deloContext, CancellationToken cancellationToken = default)
        {
            // Tracked entities are searched first, so an unsaved counterpart is found before the
            // database is queried. SingleOrDefault throws if two candidates match.
            return dataContext.GetLocal<IPrjRc>().SingleOrDefault(
                       p =>
                           (p.IsnPrj != prjRc.IsnPrj) &&
                           p.IsnPrjBatch == prjRc.IsnPrjBatch &&
                           ((prjRc.CurrentFlag == 1 && p.CurrentFlag == 0) ||
                            (prjRc.CurrentFlag == 0 && p.CurrentFlag == 1))
                   )
                   ?? await dataContext.PrjRcs.SingleOrDefaultAsync(
                       p =>
                           (p.IsnPrj != prjRc.IsnPrj) &&
                           p.IsnPrjBatch == prjRc.IsnPrjBatch &&
                           ((prjRc.CurrentFlag == 1 && p.CurrentFlag == 0) ||
                            (prjRc.CurrentFlag == 0 && p.CurrentFlag == 1)),
                       cancellationToken);
        }
        
        /// <summary>
        /// Does all the work that must finish before the save: it sets the business version, sets
        /// the fields that depend on it, loads the docgroup and, for a new non-version record,
        /// produces the registration number.
        /// </summary>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The entry's state, flags and last version first (the pre-mutation step of .4.cs).
            await OnPreCmplMutationAsync(entityEntry, cancellationToken);

            // A missing version is guessed from the entry state: an Added record that is not
            // flagged as a new project becomes a Version, and anything else becomes New.
            var pkCustomArg = NormalizeAndGetPrimaryKey<PrjRcPkCustomArg>(false);
            if (pkCustomArg != null && pkCustomArg.BusinessVersion == PrjRcBusinessVersion.None)
                pkCustomArg.BusinessVersion = (entityEntry.State == EntityState.Added && !pkCustomArg.IsNewProject.GetValueOrDefault())
                    ? PrjRcBusinessVersion.Version
                    : PrjRcBusinessVersion.New;

            // Не угадали с версией - должны по факту коррекции одного из полей поставить другую версию
            if ((PrjRc.BusinessVersion == PrjRcBusinessVersion.Version) && entityEntry.AnyFieldsChanged("HasText","HasFiles","CurrentFlag"))
            {
                // The null-forgiving access needs a primary-key argument whenever the guess is
                // corrected.
                PrjRc.BusinessVersion = PrjRcBusinessVersion.New;
                pkCustomArg!.BusinessVersion = PrjRcBusinessVersion.New;
            }
            else if ((PrjRc.BusinessVersion == PrjRcBusinessVersion.New) && entityEntry.AnyFieldsChanged("TextRtf"))
            {
                // Switching to a Version changes which rights apply, so they are checked again at
                // this point.
                PrjRc.BusinessVersion = PrjRcBusinessVersion.Version;
                pkCustomArg!.BusinessVersion = PrjRcBusinessVersion.Version;

                await CheckRightsAsync(entityEntry, cancellationToken);
            }

            // Versions carry no free number or current flag; only non-versions get a default
            // author org-unit kind.
            if (PrjRc.BusinessVersion != PrjRcBusinessVersion.Version)
            {
                if (PrjRc.AuthorOrgUnitKind == null)
                    PrjRc.AuthorOrgUnitKind = await DataContextHelper.GetAuthorOrgUnitKindAsync(cancellationToken);
            }
            else
            {
                PrjRc.FreeNum = null;
                PrjRc.CurrentFlag = null;
            }

            ClearLockPropertiesIfNeeded(entityEntry);

            if (_isVersionCreate && pkCustomArg is { IsnPrj: > 0 })
            {
                var prjRcPk = DataContext.CreatePrimaryKey<IPrjRc>(pkCustomArg.IsnPrj);
                var lastPrjRc = DataContext.EnsureTracked(await DataContext.PrjRcs.SingleOrDefaultAsync(p => p.IsnPrj == prjRcPk.IsnPrj, cancellationToken));
            }

            // Only docgroups whose Module name starts with "Prj" may hold projects; any other
            // raises OTHER_24.
            Docgroup = await DataContextHelper.GetDocgroupAsync(PrjRc.DueDocgroup, cancellationToken);
            if (!Docgroup.Module.StartsWith(nameof(Module.Prj)))
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_24");

            // IsnNode!.Value throws if the linked department has no node.
            _docgroupClDocnumberFlagIsnNode = (await DataContextHelper.GetLinkedOrganizDepForCurrentCardAsync(cancellationToken)).IsnNode!.Value;

            // Version creation and restore keep the numbers they already have, so numbering runs
            // only for ordinary saves.
            if (!_isVersionCreate && !_isRestore)
            {
                // The template must be at least as long as the Id position, otherwise the docgroup
                // is rejected.
                if (string.IsNullOrEmpty(Docgroup.DocgroupCl.PrjShablon) ||
                    (Docgroup.DocgroupCl.PrjShablon.Length < Constants.DocgroupCl.Pos.Prj.Id))
                    throw BusinessErrorLoc<BusinessLogicException>("REQUEST_PRJ_INVALID_DOCGROUP");

                if (string.IsNullOrEmpty(Docgroup.DocgroupCl.PrjShablon[Constants.DocgroupCl.Pos.Prj.Number].ToString()))
                    throw BusinessErrorLoc<BusinessLogicException>("REQUEST_PRJ_INVALID_DOCGROUP_PRJ_SHABLON_NUMBER");

                // The template character at the Number position selects the source of the number:
                // either a named numerator or the autonumber counter.
                if (Docgroup.DocgroupCl.PrjShablon[Constants.DocgroupCl.Pos.Prj.Number] == Constants.DocgroupCl.Symbol.Flag.UseNumerator)
                {
                    // A numerator is required, is trimmed, and must pass Numerator.IsValid before
                    // the lookup.
                    if (PrjRc.Numerator == null)
                        throw BusinessErrorLoc<BusinessLogicException>("VALIDATION_REQUIRED_NUMERATOR");

                    PrjRc.Numerator = PrjRc.Numerator.Trim();

                    if (!Numerator.IsValid(PrjRc.Numerator))
                        throw BusinessErrorLoc<BusinessLogicException>("VALIDATION_MATCH_NUMERATOR");

                    var numerator = await DataContext.Numerators
                        .SingleOrDefaultAsync(p => p.Num == PrjRc.Numerator &&
                                                   p.SeriaSid == PrjRc.PrjYear &&
                                                   p.DueDocgroup == PrjRc.DueDocgroup, cancellationToken);

                    // When no numerator row exists for this number, year and docgroup, the record
                    // takes the security group and level of the docgroup's sgroup.
                    if ((numerator == null) &&
                        (Docgroup.DocgroupCl.PrjIsnSgroup != null))
                    {
                        var sgroup = await DataContextHelper.GetSgroupAsync(Docgroup.DocgroupCl.PrjIsnSgroup!.Value, cancellationToken);
                        PrjRc.PrjSecurgroup = sgroup.Securgroup;
                        PrjRc.Securlevel = sgroup.Securlevel;
                    }

                    // The database table function returns the number's isn, a flag and a message;
                    // all values go in as parameters created by DataContext.CreateParameter.
                    var result = await DataContext.Database
                        .GetDbConnection()
                        .QueryAsync<NumerFunction2Entry>($@"
                          SELECT IsnNum result_NUM, Flag result_Flag, resmessage
                          FROM table(ecmnumerfunction2({DataContext.CreateParameter(PrjRc.Numerator)},
                                                       {DataContext.CreateParameter(Docgroup.DocgroupCl.IsnNode)},
                                                       {DataContext.CreateParameter(PrjRc.PrjDate)},
                                                       {DataContext.CreateParameter(PrjRc.PrjYear)},
                                                       {DataContext.CreateParameter(PrjRc.DueDocgroup)},
                                                       {DataContext.CreateParameter((int)NumeratorRouteKind.Prj)}))", cancellationToken);

                    // Single throws unless the function returns exactly one row.
                    var entry = result.Single();

                    LogInformation($"isn={entry.ResultNum},flag={entry.ResultFlag},message={entry.ResMessage}");

                    // A null flag or any value other than OK is logged and raised with the
                    // function's message, or an empty message if it gave none.
                    if ((entry.ResultFlag == null) || (entry.ResultFlag != Numerator.Flag.OK))
                    {
                        LogError($"Flag={entry.ResultFlag}, IsnNum={entry.ResultNum}, PrjRcdate={PrjRc.PrjDate}, PrjRcyear={PrjRc.PrjYear}, PrjRcDueDocgroup={PrjRc.DueDocgroup}, Numerator={PrjRc.Numerator}");
                        throw new BusinessLogicException(entry.ResMessage ?? "");
                    }

                    PrjRc.PrjDocIsnNum = entry.ResultNum;
                }
                else
                {
                    // An existing non-zero PrjDocIsnNum is kept; otherwise the next autonumber is
                    // taken.
                    if (PrjRc.PrjDocIsnNum is 0 or null)
                    {
                        // SingleAsync needs exactly one counter row whose TabName is "IPrjRc".
                        var autoNum = await DataContext.AutonumCtrls.SingleAsync(p => p.TabName == nameof(IPrjRc), cancellationToken);

                        // For example, a stored counter of 41 gives 42, and with ClfValue "5" the
                        // number becomes 47. A ClfValue that is not an integer makes
                        // Convert.ToInt32 throw.
                        var autonum = autoNum.Value.GetValueOrDefault() + 1;

                        if (!string.IsNullOrWhiteSpace(Docgroup.DocgroupCl.ClfValue) &&
                            (Convert.ToInt32(Docgroup.DocgroupCl.ClfValue) != 0))
                            autonum += Convert.ToInt32(Docgroup.DocgroupCl.ClfValue);

                        if (autonum is < 000000000 or > 999999999999)
                            throw BusinessErrorLoc<BusinessLogicException>(tag: 30003, "OTHER_90", DocType.Prj);
                        
                        // The stored counter receives the next counter value without the offset,
                        // so 42 is saved in the example above.
                        if (autoNum != null)
                            autoNum.Value = autoNum.Value.GetValueOrDefault() + 1;

                        PrjRc.PrjDocIsnNum = autonum;
                    }

                    // These are assigned inside the do-block and read after it by the
                    // zero-trimming step.
                    string numPattern;
                    int numberFlag;
                    int numberLength;

                    // The do/while(false) block runs once, and its break statements jump past the
                    // pattern rewrite to the trimming step.
                    do
                    {

                        if (Docgroup.DocgroupCl.PrjShablon == null || Docgroup.DocgroupCl.PrjShablon.Length < Constants.DocgroupCl.Pos.Prj.Number)
                            throw BusinessErrorLoc<BusinessLogicException>(tag: 30003, "OTHER_91");

                        // The template character at the Number position is parsed as a digit; a
                        // non-digit makes int.Parse throw.
                        numberFlag = int.Parse(Docgroup.DocgroupCl.PrjShablon[Constants.DocgroupCl.Pos.Prj.Number].ToString());

                        // Year numbering starts from ClfValue. Only YearShort appends year digits:
                        // a year such as 2024 adds "24", while a year of one or two digits adds
                        // just its last digit.
                        if ((numberFlag == Constants.DocgroupCl.Number.Flag.YearShort) || (numberFlag == Constants.DocgroupCl.Number.Flag.YearLong))
                        {
                            PrjRc.PrjDocNum =
                                Docgroup.DocgroupCl.ClfValue;

                            if (numberFlag == Constants.DocgroupCl.Number.Flag.YearShort)
                                PrjRc.PrjDocNum += string.Join("", PrjRc.PrjYear.ToString()!.Length <= 2
                                    ? PrjRc.PrjYear.ToString()![^1].ToString()
                                    : PrjRc.PrjYear.ToString()![^2..]);

                            // The number is zero-padded to nine digits; for example, 42 becomes
                            // "000000042", so ClfValue "AB" with 2024 gives "AB24000000042".
                            PrjRc.PrjDocNum += PrjRc.PrjDocIsnNum!.Value.ToString().PadLeft(9, '0');

                            // The allowed length is 10 plus the ClfValue length plus 4, which is
                            // 16 for "AB"; the 13 characters of the example pass. A null ClfValue
                            // throws.
                            numberLength = 10 + Docgroup.DocgroupCl.ClfValue!.Length + 4;

                            if ((PrjRc.PrjDocNum?.Length ?? 0) > numberLength)
                                throw BusinessErrorLoc<BusinessLogicException>(tag: 30003, "OTHER_92");
                        }
                        else if (numberFlag == Constants.DocgroupCl.Number.Flag.UserOrgNum)
                        {
                            string isl;
                            // A node of -1 means the card has no linked department node, so the
                            // current user's org unit is used; a missing sid becomes "", which
                            // leaves only the nine digits.
                            if (_docgroupClDocnumberFlagIsnNode != -1)
                                isl = await DataContextHelper.GetLinkedOrgUnitSidAsync(_docgroupClDocnumberFlagIsnNode, cancellationToken) ?? "";
                            else
                                isl = await DataContextHelper.GetLinkedOrgUnitSidForCurrentUserAsync(cancellationToken) ?? "";

                            PrjRc.PrjDocNum = isl + PrjRc.PrjDocIsnNum!.Value.ToString().PadLeft(9, '0');
                        }
                        else
                            PrjRc.PrjDocNum = PrjRc.PrjDocIsnNum!.Value.ToString().PadLeft(9, '0');

                        // The block "AAAABBBBB" in the template becomes eleven zeros before the
                        // tail after the Number position is examined.
                        numPattern = Docgroup.DocgroupCl.PrjShablon.Replace("AAAABBBBB", "00000000000");

                        // A template that ends at the Number position has no tail, so the number
                        // stays as built.
                        if (numPattern.Length < Constants.DocgroupCl.Pos.Prj.Number + 1)
                            break;

                        numPattern = numPattern[(Constants.DocgroupCl.Pos.Prj.Number + 1)..];

                        // The tail is applied only when every character is '@', '+' or '!'; an
                        // empty tail also passes this test and reaches the length check.
                        if (!numPattern.All(ch => ch is '@' or '+' or '!'))
                            break;

                        // The tail maps position by position, so its length must equal the
                        // number's.
                        if (PrjRc.PrjDocNum!.Length != numPattern.Length)
                            throw BusinessErrorLoc<BusinessLogicException>(tag: 30003, "DELO_OTHER_683");

                        // '@' drops the character, '+' keeps the number's character at that index,
                        // and '!' inserts the first character of ClfValue; for example, tail
                        // "@@+++" over "00042" gives "042".
                        PrjRc.PrjDocNum = numPattern.Select((ch, index) =>
                        {
                            return ch switch
                            {
                                '@' => "",
                                '+' => PrjRc.PrjDocNum[index].ToString(),
                                '!' => Docgroup.DocgroupCl.ClfValue?[0].ToString(),
                                _ => ""
                            };
                        }).StringJoin("");
                    } while (false);

                    // Numbers shorter than 17 characters, other than UserOrgNum, may lose the
                    // leading zeros of their nine-digit block.
                    if ((PrjRc.PrjDocNum!.Length < 17) && (numberFlag != Constants.DocgroupCl.Number.Flag.UserOrgNum))
                    {
                        // nLen is the length left after removing the nine digits, ClfValue, and
                        // two more characters in the YearLong case.
                        long nLen;
                        if (numberFlag == Constants.DocgroupCl.Number.Flag.YearLong)
                            nLen = PrjRc.PrjDocNum.Length - 11 - Docgroup.DocgroupCl.ClfValue!.Length;
                        else
                            nLen = PrjRc.PrjDocNum.Length - 9 - Docgroup.DocgroupCl.ClfValue!.Length;

                        // The trimming works on the last nine characters, and only when
                        // Numerator.IsValid accepts them.
                        var numStr = PrjRc.PrjDocNum.Substring(PrjRc.PrjDocNum.Length - 9, 9);

                        if (Numerator.IsValid(numStr))
                        {
                            var num = int.Parse(numStr).ToString();
                            // Trimming happens only if the number is longer than the prefix length
                            // plus the significant digits. For ClfValue "A", year 2024 and number
                            // 5, "A24000000005" has 12 characters, which is more than 9+1+1.
                            var isOk = (numberFlag == Constants.DocgroupCl.Number.Flag.YearLong) &&
                                       (PrjRc.PrjDocNum!.Length > (11 + Docgroup.DocgroupCl.ClfValue.Length + num.Length));
                            if (!isOk && (numberFlag != Constants.DocgroupCl.Number.Flag.YearLong))
                            {
                                isOk = (PrjRc.PrjDocNum.Length > (9 + Docgroup.DocgroupCl.ClfValue.Length + num.Length));
                            }

                            if (isOk)
                            {
                                if (numberFlag == Constants.DocgroupCl.Number.Flag.YearLong)
                                {
                                    PrjRc.PrjDocNum = PrjRc.PrjDocNum.Substring(0, (int)(PrjRc.PrjDocNum.Length - 11 + nLen - Docgroup.DocgroupCl.ClfValue.Length) - num.Length + 1) +
                                                      PrjRc.PrjDocNum.Substring((int)(PrjRc.PrjDocNum.Length - 11 + nLen - Docgroup.DocgroupCl.ClfValue.Length + 1), 11 + Docgroup.DocgroupCl.ClfValue.Length);
                                }
                                else
                                {
                                    // Keeps the prefix before the nine digits and appends the
                                    // significant digits, so the example becomes "A24" + "5" =
                                    // "A245".
                                    PrjRc.PrjDocNum = PrjRc.PrjDocNum.Substring(0, PrjRc.PrjDocNum.Length - 9) +
                                                      PrjRc.PrjDocNum.Substring(PrjRc.PrjDocNum.Length - num.Length, num.Length);
                                }
                            }
                        }
                    }

                    // A missing inner date copies PrjDate, and a year of 0 takes the current local
                    // year.
                    if (PrjRc.PrjInnerDate == default)
                        PrjRc.PrjInnerDate = PrjRc.PrjDate;

                    if (PrjRc.PrjInnerYear == 0)
                        PrjRc.PrjInnerYear = DateTimeOffset.Now.Year;

                    // A blank or whitespace-only inner number is replaced by the value from
                    // GetMaxPrjInnerNumAsync.
                    if (string.IsNullOrEmpty(PrjRc.PrjInnerNum?.Trim()))
                        PrjRc.PrjInnerNum = (await GetMaxPrjInnerNumAsync(cancellationToken)).ToString();

                }
            }
        }

        /// <summary>
        /// Raises a localized business error at the first rule that fails; the order of the checks
        /// decides which error the caller sees.
        /// </summary>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // When a counterpart record is loaded, the rights are judged on it rather than on the
            // record being saved.
            var security = DataContextHelper.PrjRcSecurity(LastPrjRc ?? PrjRc);

            // Registering a document from the project has its own rights check unless the caller
            // also asked for no check.
            if (Context.ContainsKey<CustomArgumentRegisterDocFromPrj>() &&
                !Context.ContainsKey<CustomArgumentRegisterDocFromPrjWithNoCheck>())
                await CheckRegisterDocFromPrjRightsAsync(PrjRc, cancellationToken);
            
            // An Added record registered from a buffer message needs that message to exist; an
            // IsnBufMessage of 0 skips the check.
            if (((entityEntry.State == EntityState.Added) && Context.TryGetValue(out CustomArgumentRegisterFromBufMessage? buf)) && (buf.IsnBufMessage != 0) &&
                (await DataContextHelper.GetEntityByPrimaryKeyAsync<IBufMessage>(buf.IsnBufMessage, cancellationToken: cancellationToken) == null))
                throw BusinessErrorLoc<BusinessLogicException>("REGISTER_FROM_BUFMESSAGE_NOT_EXISTS",
                    MutationLogicErrors.PRJ_DP);

            // When the system parameters say the security level counts, the user must have access
            // to the record's level, with null treated as 0.
            if ((await DataContextHelper.GetSysParmsAsync(cancellationToken)).PrjRcSecurlevelConsider() &&
                !User.HasSecurAccess(PrjRc.Securlevel.GetValueOrDefault()))
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_8");

            if ((entityEntry.State == EntityState.Added) || _isRestore)
            {
                // Creating a version or restoring needs both read rights and project-work rights
                // on the record; a plain add needs only the AddProject right on the target
                // docgroup.
                if (_isVersionCreate || _isRestore)
                {
                    if (!await security.CanReadAsync(cancellationToken))
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");

                    if (!await security.CanWorkWithPrjAsync(cancellationToken))
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_66");
                }
                else if (!User.HasDeloRightForDocgroup(AbsoluteRightDelo.AddProject, PrjRc.DueDocgroup))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_7", Docgroup.DocgroupCl.ClassifName);
            }
            else if (entityEntry.State.IsUpdateOrDelete())
            {
                // Update and delete rights are judged on the values before the change, taken from
                // the counterpart's original entity when there is one.
                var originalSecurity = DataContextHelper.PrjRcSecurity(LastPrjRc is not null ? DataContextHelper.GetOriginalEntity(LastPrjRc) : OriginalPrjRc);

                if (!Context.ContainsKey<CustomArgumentRegisterDocFromPrj>() && !await originalSecurity.CanReadAsync(cancellationToken))
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");

                // A delete, or a modification touching any field other than the two stage fields,
                // also needs project-work rights; changing only the stage needs read rights alone.
                if (entityEntry.State == EntityState.Deleted || (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChangedExceptOf(nameof(PrjRc.PrjStage), nameof(PrjRc.IsnPrjStage))))
                {
                    if (!await originalSecurity.CanWorkWithPrjAsync(cancellationToken))
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_66");
                }
            }

            if (entityEntry.State != EntityState.Deleted)
            {
                if (entityEntry.AnyFieldsChanged(nameof(PrjRc.PrjStage), nameof(PrjRc.IsnPrjStage)))
                {
                    // Entering stage 7 or 8 from below 7 (or on add), or leaving 7 or 8 for a
                    // stage below 7, needs both the endorse and the sign management rights. For
                    // example, 8 to 3 is checked, 7 to 8 is not, and 8 to 5 is exempt when every
                    // PrjReturn is newly added.
                    if (
                        (
                            (PrjRc.PrjStage == 7 || PrjRc.PrjStage == 8) &&
                            (entityEntry.State == EntityState.Added || OriginalPrjRc.PrjStage < 7)
                        ) ||
                        (
                            PrjRc.PrjStage < 7 && entityEntry.State == EntityState.Modified &&
                            (OriginalPrjRc.PrjStage == 7 || OriginalPrjRc.PrjStage == 8) &&
                            !(PrjRc.PrjStage == 5 &&
                              PrjRc.PrjReturns.Any() && PrjRc.PrjReturns.All(p =>
                                  DataContext.Entry(p).State == EntityState.Added))
                        )
                    )
                    {
                        if (!await security.CanManageEndorseAsync(cancellationToken) ||
                            !await security.CanManageSignAsync(cancellationToken))
                            throw BusinessErrorLoc<BusinessLogicException>("OTHER_77");
                    }
                }
            }

            // Moving a record to another docgroup needs the AddProject right on the new docgroup.
            if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(PrjRc.DueDocgroup)) &&
                !User.HasDeloRightForDocgroup(AbsoluteRightDelo.AddProject, PrjRc.DueDocgroup))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_7", Docgroup.DocgroupCl.ClassifName);
        }

        /// <summary>
        /// Runs after validation; every step that follows is skipped unless the normalized
        /// primary-key argument is a PrjRcPkCustomArg.
        /// </summary>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The checks and field values before the save (.3.cs).
            await ValidateAsync(entityEntry, cancellationToken);

            var pkCustomArg = NormalizeAndGetPrimaryKey<IPrjRc>(entityEntry, cancellationToken, true);
            if (pkCustomArg is PrjRcPkCustomArg)
            {
                if (_isVersionCreate)
                {
                    // The new reference files of a version are linked through the file service one
                    // by one before their category is set.
                    if (MutationAssistant.TryGetNewEntities<IRefFile>(out var refFiles))
                    {
                        foreach (var refFile in refFiles)
                        {
                            await DataContextHelper.RefFileFunctions.NewFileServiceSaveLinkAsync(refFile, isn => GetEntityByPrimaryKeyAsync<IRefFile>(isn), CallerInfo());
                        }

                        var docgroupCl = await DataContextHelper.GetDocgroupClClassAsync(PrjRc.DueDocgroup, PrjRc, cancellationToken);

                        // The category comes from PrjRc.Category, or from the docgroup's file
                        // category when that is null; a null result leaves the files' category as
                        // it is.
                        var intValue = (DataContextHelper as IHasFileCategory)!.GetFileCategoryIsnFromIsl(PrjRc.Category ?? docgroupCl.IsnFileCategory);

                        if (intValue != null)
                        {
                            foreach (var refFile in refFiles)
                            {
                                refFile.IsnFileCategory = intValue;
                            }
                        }
                    }
                }

                // Тексты
                var textSrc = Context.GetValue<PrjTextCustomArg>();
                if (PrjRc.TextRtf != null)
                {
                    // Replacing the text while other versions exist moves the current RTF into
                    // storage and then clears it, instead of writing new content.
                    if (textSrc is { ReplaceText: true } && PrjRc.HasOtherVersions(DataContext))
                    {
                        await DataContextHelper.TolkFunctions.TolkMoveObject2StorageAsync(PrjRc.GetGlobalContentId(), FileKind.RTF, false, cancellationToken);
                        await DataContextHelper.TolkFunctions.TolkClearStorageAsync2(PrjRc.GetGlobalContentId(), FileKind.RTF, cancellationToken);
                    }
                    else
                    {
                        // Otherwise the RTF is turned into bytes, converted to Word format, and
                        // stored under FileKind.PlainText for the record's global content id.
                        await using var stream = PrjRc.TextRtf.Stream();
                        var source = new RtfFakeFileContentStreamConverter().FileContentToBytes(stream);

                        var converter = new Rtf2MsWordFileContentStreamConverter();
                        source = await converter.FileContentToStreamAsync(new MemoryStream(source), null, Context, cancellationToken);
                        
                        await DataContextHelper.FileStorageFunctions.StorageAddFromDbStreamAsync(PrjRc.GetGlobalContentId(),
                            FileKind.PlainText,
                            source,
                            cancellationToken);
                    }

                    if (textSrc != null && textSrc.AddRtfVersionAsRef)
                    {
                        // The reference title is "Версия документа", then " от " with the date as
                        // day.month.year if there is one, then the direction (or "<не задано>"),
                        // FreeNum and BeginText, cut to 100 characters.
                        await DataContextHelper.TolkFunctions.TolkAddAsync(PrjRc.GetGlobalContentId(), string.Join("|", TolkKind.Ref, TolkSubKind.CrdPrj),
                            new string(string.Concat("Версия документа", PrjRc.PrjDate != null ? " от " + PrjRc.PrjDate.ToString("dd.MM.yyyy") : "", " ", string.Concat(new[]
                                {
                                    PrjRc.DocDirection != null
                                        ? DataContextHelper.UfolderCacheService.GetUfolderAsString(PrjRc.DocDirection.Value)
                                        : "<не задано>", PrjRc.FreeNum, PrjRc.BeginText
                                }))
                                .Take(100).ToArray()), FileKind.RTF, true, GetMutationContext(),
                            cancellationToken);
                    }
                }

                // Доп. файлы
                var additionalSrc = Context.GetValue<AdditionalFilesCustomArg>();

                if (additionalSrc?.Files != null)
                {
                    // With ReplaceAdditional, the files that come from existing reference files
                    // are first added to the ref-int buffers by their FileId.
                    if (textSrc is { ReplaceAdditional: true })
                        await DataContextHelper.AddRefIntBufsAsync(PrjRc, additionalSrc.Files.Where((p) => p.SourceType == AdditionalFileSourceType.RefFile).Select((p) => p.RefFile!.FileId), cancellationToken);
                    // Only stream and directory files whose extension has a mapping are stored;
                    // the kind is the integer after the first character of the mapping's joined
                    // name, and int.Parse throws if it is not numeric.
                    foreach (
                        var (file, kind) in
                        from file in additionalSrc.Files
                        where file.SourceType == AdditionalFileSourceType.FileStream || file.SourceType == AdditionalFileSourceType.FilesDirectory
                        let extMap = DataContextHelper.GetExtensionMappingServicesByIncludedExtensionName<ExtensionMapping>(file.Extension)
                        where extMap != null
                        let kind = int.Parse(extMap!.JoinedExtensionName![1..])
                        select (file, kind))
                    {
                        var isn = await DataContextHelper.TolkFunctions.TolkAddAsync(PrjRc.GetGlobalContentId(),
                            string.Join("|", TolkKind.Project, TolkSubKind.AddFile), file.DisplayName, kind,
                            true, GetMutationContext(),
                            cancellationToken);
                        // The isn returned by storage is handed back to the file entry for the
                        // caller.
                        file.SetResultIfAssigned(isn);
                    }
                }

                // The old text is saved as a version, and the transport that follows runs only
                // inside this branch.
                if (textSrc is { AddOldTextAsVersion: true })
                {
                    var oldImage = DataContext.EnsureTracked(await GetEntityOriginalValuesAsync(PrjRc, cancellationToken));

                    // Only a New business version whose original values had text gets a saved
                    // version, built from a copy of the current values.
                    if ((PrjRc.BusinessVersion == PrjRcBusinessVersion.New) && oldImage.TextRtf != null)
                        DataContext.EnsureTracked(
                            await DataContextHelper.PrjRefFunctions.CreateAndSavePrjDocumentVersionCLOBAsync(Fill((IPrjRc)DataContext.Entry(PrjRc).CurrentValues.ToObject(), p =>
                                {
                                    // The copy takes its year, number and suffix from the old text
                                    // and drops the note.
                                    p.PrjYear = oldImage.TextRtf.Year;
                                    p.FreeNum = oldImage.TextRtf.Num;
                                    p.Prjsuf = oldImage.TextRtf.Suffix;
                                    p.Note = null;
                                }),
                                oldImage.TextRtf,
                                cancellationToken));
                    // Транспортировка
                    await DataContextHelper.TransitionsSchemeHelper
                        .TransportAsync(PrjRc,
                            Context.GetValue<TransferProcessTransportCustomStorageArg>(),
                            GetMutationContext(), cancellationToken);
                }
            }
        }

        /// <summary>
        /// Returns the org node of the card's linked department when the template numbers by
        /// organization, and -1 otherwise.
        /// </summary>
        private async Task<long> GetIsnNumBaseAsync(CancellationToken cancellationToken = default)
        {
            var isnNumBase = (long)-1;
            if (NumcreationBase.UseOrgNum(Docgroup.DocgroupCl.PrjShablon))
                isnNumBase = (await DataContextHelper.GetLinkedOrganizDepForCurrentCardAsync(cancellationToken)).IsnNode!.Value;
            else
                isnNumBase = -1;
            return isnNumBase;
        }

        /// <summary>
        /// Runs only when archive support is unlocked in the configuration and the docgroup is an
        /// archive group.
        /// </summary>
        private async Task ChangeArPrjValueForDocgroupAsync(CancellationToken cancellationToken = default)
        {
            if (!ConfigurationManager.GetValue(nameof(ServicesOptions.ArchiveSupport), _Services.ArchiveSupport,
                    OptionsSource.Unlocked))
            {
                return;
            }

            if (!Docgroup.DocgroupCl.IsArchive)
                return;

            // Reads the undeleted archive docgroups, filtered on the record being filed in ufolder
            // 2990 with kind 7.
            var arDocgroups = await DataContext.ArDocgroups
                .Where(d => d.IsDel == 0 &&
                            DataContext.RefUfolders.Any(ru =>
                                ru.IsnRefDoc == PrjRc.IsnPrj && ru.KindDoc == 7 && ru.Isn == 2990d))
                .ToListAsync(cancellationToken);

            foreach (var arDocgroup in arDocgroups)
            {
                var arPrjValue = await DataContext.ArPrjValues
                    .SingleOrDefaultAsync(p => p.IsnPrj == PrjRc.IsnPrj && p.IsnObject == arDocgroup.IsnArDescript,
                        cancellationToken);

                // First() throws if the docgroup has no additions row, and the loop needs one
                // before it copies the additional values.
                Docgroup.DocgroupCl.EnsureEntityLoaded(p => p.DocgroupClAdditions.First(), DataContext);

                arDocgroup.SetAdditionalValuesToEntity(Docgroup.DocgroupCl.DocgroupClAdditions.First());

                // Only missing values are created, each with the group's default value; existing
                // rows are left unchanged.
                if (arPrjValue == null)
                {
                    await AddAsync(Fill(DataContext.CreateArPrjValue(), p =>
                    {
                        p.IsnPrj = PrjRc.IsnPrj;
                        p.IsnObject = arDocgroup.IsnArDescript;
                        p.CharValue = arDocgroup.DefValue;
                    }), GetMutationContext());

                    _arPrjValueUpdated = true;
                }
            }

            if (_arPrjValueUpdated)
                await GetArPrjValueCacheTotalCountAsync(cancellationToken);
        }

        /// <summary>
        /// After the save, the security levels of the attached files are checked against the
        /// record.
        /// </summary>
        public override async Task ApplyLogicAfterAsync(CancellationToken cancellationToken = default)
        {
            await DataContextHelper.RefFileFunctions.CheckFilesSecurlevelAsync(Context, PrjRc, DocRc);
        }

        /// <summary>
        /// Runs only when the saved draft is current (also a new version or a restored one) and the
        /// change does not come from BPM. It clears the current flag on the other drafts of the
        /// batch and on rows whose IsnNumBase equals the batch, directly in the database; the saved
        /// draft stays current.
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // The steps after the save (.2.cs, then .4.cs).
            await AfterMutationWithSaveAsync(cancellationToken);
            // The post-mutation core step runs before the flag checks, so it also runs for records
            // that are not current.
            await OnPostMutationCoreAsync(DataContext.Entry(PrjRc), cancellationToken);

            // A null current flag counts as 0, so such a record never resets the others.
            if ((PrjRc.CurrentFlag ?? 0) == 0)
                return;

            // A BPM argument whose IsBpm is true ends the method; an absent argument or a null
            // IsBpm does not.
            var arg = Context.ContainsKey<CustomArgumentBpm>() ? Context.GetValue<CustomArgumentBpm>() : null;
            var isBpm = arg?.IsBpm;
            if (isBpm == true)
                return;

            // ExecuteUpdateAsync writes straight to the database, so tracked copies of the other
            // records still show CurrentFlag 1 in memory.
            await DataContext.PrjRcs
                .Where(p => p.IsnPrj != PrjRc.IsnPrj && (p.IsnPrjBatch == PrjRc.IsnPrjBatch || p.IsnNumBase == PrjRc.IsnPrjBatch) && p.CurrentFlag == 1)
                .ExecuteUpdateAsync(s => s.SetProperty(p => p.CurrentFlag, 0), cancellationToken);
        }
    }
}

/*
 * Validates, authorizes and completes each tracked change to a user record (IUserCl) or one of its
 * child rows before it is saved. ApplyPreLogicAsync resolves the owning user into ModifiedUser,
 * ModifiedUserEntry and OriginalModifiedUser, loads system parameters and validates field values;
 * the later steps read those fields, so it has to run first. CheckRightsAsync then decides which
 * permission checks the caller must pass, and ApplyPostLogicAsync assigns sequence keys and
 * rejects duplicate values. ApplyLogicReverseAsync brings dependent child rows in line with the
 * user's positional rights strings, where character N-1 holds the flag for right number N, and
 * then saves. Per-user results are memoized through DeloContext rights caches and logic states, so
 * several entries for the same user repeat no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.License;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Licensing.Abstractions;
using Briraria.Platform.Licensing.Models;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public partial class UserMutationLogic : BaseMutationLogic
{
  /// <summary>
  /// System parameters loaded in ApplyPreLogicAsync. ChangePass() and TechAdminType() are read from
  /// it during validation, rights checks and reverse logic, so it stays null until pre-logic has
  /// run.
  /// </summary>
  private SysParms _sysParms;
  /// <summary>
  /// Resolved once in the constructor; supplies the last license check result for the compliance
  /// checks on AvSystems.
  /// </summary>
  private readonly ILicenseComplianceChecker _complianceChecker;
  
  /// <summary>
  /// The user being changed. It is the entry itself when the entry is an IUserCl; otherwise it is
  /// the user reached through the child row's UserCl reference.
  /// </summary>
  protected IUserCl ModifiedUser;
  
  /// <summary>
  /// Copy of ModifiedUser built from the tracker's original values. Rights flags are compared
  /// against it to detect flips, and IsMyUserAsync uses it as the rights-cache key.
  /// </summary>
  protected IUserCl OriginalModifiedUser;
  
  /// <summary>
  /// Tracker entry of ModifiedUser. State and changed-field tests on the user go through it even
  /// when the entry being processed is a child row.
  /// </summary>
  protected EntityEntry ModifiedUserEntry;
  
  /// <summary>
  /// Set to true in ApplyPreLogicAsync only when the processed entry is itself an IUserCl;
  /// CheckRightsAsync uses it to pick user-field checks or child-row checks.
  /// </summary>
  protected bool IsUser;
  
  /// <summary>
  /// Mode for CheckBaseUserRightsAsync: the caller needs the Users tech right with no department
  /// restriction.
  /// </summary>
  private const string CheckRightsTypeUnlimit = "Unlimit";
  
  /// <summary>
  /// Mode for CheckBaseUserRightsAsync: the caller must manage this particular user, as decided by
  /// IsMyUserAsync.
  /// </summary>
  private const string CheckRightsTypeMine = "Mine";

  /// <summary>
  /// Matches strings made only of spaces and '0', the form meaning no flag is set. The empty string
  /// also matches.
  /// </summary>
  private static readonly Regex _mask0 = new("^[ 0]*$", RegexOptions.Compiled);
  /// <summary>
  /// Allowed symbols for binary rights strings. Any '2' or other character fails the match.
  /// </summary>
  private static readonly Regex _mask01 = new("^[ 01]*$", RegexOptions.Compiled);
  /// <summary>
  /// Allowed symbols for three-state rights strings such as DeloRights and a card's Funclist.
  /// </summary>
  private static readonly Regex _mask012 = new("^[ 012]*$", RegexOptions.Compiled);
  
  /// <summary>
  /// Card rights that carry IUserCardDocgroup rows. ValidateUserCardDocgroup accepts FuncNum only
  /// from this set, and UserCardReverseAsync keeps a "0." row for each of these rights that the
  /// card grants.
  /// </summary>
  private static readonly CardRightBase[] _testingUserCardsRights = [
    CardRightDelo.RegDoc,
    CardRightDelo.EditRc,
    CardRightDelo.DelRc,
    CardRightDelo.AddFiles,
    CardRightDelo.ReadFiles,
    CardRightDelo.UpdFiles,
    CardRightDelo.DelFiles,
    CardRightDelo.SevSend,
    CardRightDelo.EditArRcValue,
    CardRightDelo.EditRefRubric,
    CardRightDelo.EditRefLink
  ];
  
  /// <summary>
  /// Tech rights that may appear as IUserTech.FuncNum. AddOrDeleteUserTechesReverseAsync only syncs
  /// rows at the positions of these rights.
  /// </summary>
  private static readonly TechRightBase[] _userTechListCheck = [
    TechRightDelo.Users,
    TechRightDelo.Rubrics,
    TechRightDelo.Docgroups,
    TechRightDelo.Departments,
    TechRightDelo.DeloNomenkl,
    TechRightDelo.Cabinets,
    TechRightDelo.ProcPeredachiDocs
  ];
  
  /// <summary>
  /// Maps each user-related entity interface to the property that holds the owning user's id.
  /// HasChanges reads this map to tell whether a changed row belongs to ModifiedUser, so any type
  /// passed to HasChanges must be a key here or the lookup throws.
  /// </summary>
  public static readonly Dictionary<Type, string> SupportedTypes = new()
  {
    { typeof(IUserCl), nameof(IUserCl.IsnLclassif) },
    { typeof(IUserAuthExternalId), nameof(IUserAuthExternalId.IsnLclassif) },
    { typeof(IUserCabinet), nameof(IUserCabinet.IsnLclassif) },
    { typeof(IUserCardDocgroup), nameof(IUserCardDocgroup.IsnLclassif) },
    { typeof(IUserCertProfile), nameof(IUserCertProfile.IsnUser) },
    { typeof(IUserCertificate), nameof(IUserCertificate.IsnUser) },
    { typeof(IUserDocgroupAccess), nameof(IUserDocgroupAccess.IsnLclassif) },
    { typeof(IUserEditOrgType), nameof(IUserEditOrgType.IsnUser) },
    { typeof(IUserFilesecur), nameof(IUserFilesecur.IsnLclassif) },
    { typeof(IUserHistory), nameof(IUserHistory.IsnLclassif) },
    { typeof(IUserOrganiz), nameof(IUserOrganiz.IsnLclassif) },
    { typeof(IUserParms), nameof(IUserParms.IsnUserOwner) },
    { typeof(IUserRequest), nameof(IUserRequest.IsnUser) },
    { typeof(IUserRightDocgroup), nameof(IUserRightDocgroup.IsnLclassif) },
    { typeof(IUserTech), nameof(IUserTech.IsnLclassif) },
    { typeof(IUserView), nameof(IUserView.IsnUser) },
    { typeof(IUserCard), nameof(IUserCard.IsnLclassif) },
    { typeof(IUserDep), nameof(IUserDep.IsnLclassif) },
    { typeof(IUserSecur), nameof(IUserSecur.IsnLclassif) },
    { typeof(INtfyUserEmail), nameof(INtfyUserEmail.IsnUser) },
    { typeof(ISttextControl), nameof(ISttextControl.IsnUser) }
  };
  
  /// <summary>
  /// Rights strings that must be empty or only spaces and zeros when a user is created under
  /// TechAdminType; CheckRightsAsync tests them through IsRightsFieldFilled.
  /// </summary>
  private static readonly string[] _nonEditableFieldsForCreateWithMask =
  [
    nameof(IUserCl.AvSystems),
    nameof(IUserCl.DeloRights),
    nameof(IUserCl.TechRights),
    nameof(IUserCl.StreamScanRights),
    nameof(IUserCl.ArchiveRigths)
  ];
  
  /// <summary>
  /// Child collections that may not receive changes in the same create under TechAdminType; they
  /// are passed to HasChangesInCollections.
  /// </summary>
  private static readonly Type[] _nonEditableSubtypesForCreate =
  [
    typeof(IUserSecur),
    typeof(IUserFilesecur),
    typeof(IUserCard),
    typeof(IUserDocgroupAccess),
    typeof(IUserOrganiz),
    typeof(IUserTech),
    typeof(IUserDep),
    typeof(INtfyUserEmail),
    typeof(IUserRightDocgroup),
    typeof(IUserParms),
    typeof(IUserRequest),
    typeof(IUserView),
    typeof(ISttextControl),
    typeof(IUserCertificate),
    typeof(IUserAuthExternalId)
  ];
  
  /// <summary>
  /// Absolute right numbers that ValidateUserDep allows on the "0." department. For these rights on
  /// "0.", CheckUserDepRightsAsync demands the Unlimit check rather than a department-scoped one.
  /// </summary>
  private static readonly HashSet<long> _absoluteRightAllCbx =
  [
    (long)AbsoluteRightDelo.AddResolution,
    (long)AbsoluteRightDelo.ViewConfidentionalRc,
    (long)AbsoluteRightDelo.ViewConfidentionalFile,
    (long)AbsoluteRightDelo.ViewStrictAccessFile,
    (long)AbsoluteRightDelo.ViewEvents,
    (long)AbsoluteRightDelo.EditEvents
  ];
  
  /// <summary>
  /// Absolute rights whose change requires the Unlimit check.
  /// UserClFunctions.GetUnlimitZoneOfAbsoluteRights builds the set actually used from this one.
  /// </summary>
  private static readonly HashSet<AbsoluteRightBase> _unlimitZoneOfAbsoluteRights =
  [
    AbsoluteRightDelo.Admin,
    AbsoluteRightDelo.SearchInAllCards,
    AbsoluteRightDelo.ViewAllResolution,
    AbsoluteRightDelo.GroupDeleteDoc,
    AbsoluteRightDelo.ReadFileInAllCards,
    AbsoluteRightDelo.SSTU
  ];
  
  /// <summary>
  /// Absolute rights whose grant or removal requires the caller to pass the Mine check.
  /// </summary>
  private static readonly HashSet<AbsoluteRightBase> _rightsMine =
  [
    AbsoluteRightDelo.AddProject,
    AbsoluteRightDelo.AddOrganization,
    AbsoluteRightDelo.EditOrganization,
    AbsoluteRightDelo.AddCitizen,
    AbsoluteRightDelo.EditCitizen,
    AbsoluteRightDelo.EditFreeNum,
    AbsoluteRightDelo.OnControl,
    AbsoluteRightDelo.MakeSystemQuery,
    AbsoluteRightDelo.ManageNotifications
  ];
  
  public UserMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
  {
    // The checker is fetched with GetRequiredService, so construction throws if none is
    // registered.
    _complianceChecker = ServiceProvider.GetRequiredService<ILicenseComplianceChecker>();
  }
  
  /// <summary>
  /// Maps a tech function number to the fixed ClassifId stored on IUserTech rows that
  /// AddOrDeleteUserTechesReverseAsync creates. Any number not listed, such as TechRightDelo.Users,
  /// yields 0.
  /// </summary>
  private static long GetClsID(int funcNum) =>
    funcNum == (int)TechRightDelo.Rubrics ? 107L :
      funcNum == (int)TechRightDelo.Docgroups ? 105L :
      funcNum == (int)TechRightDelo.Departments ? 104L :
      funcNum == (int)TechRightDelo.DeloNomenkl ? 119L :
      funcNum == (int)TechRightDelo.Cabinets ? 120L :
      0L;
  
  /// <summary>
  /// True when any security, admin or password field holds something other than its default of
  /// null, 0 or PasswordType.Null. CheckRightsAsync uses it on create under TechAdminType:
  /// Securlevel null or 0 passes, and a Securlevel of 3 makes the create fail.
  /// </summary>
  private bool AnyNonEditableFieldChanged() => (ModifiedUser.Securlevel.HasValue && ModifiedUser.Securlevel != 0)
                                               || ModifiedUser.Protected != 0
                                               || ModifiedUser.Deleted != 0
                                               || ModifiedUser.Password != null
                                               || ModifiedUser.Admin != 0
                                               || ModifiedUser.AdmSystems != null
                                               || ModifiedUser.LoginAttempts != 0
                                               || ModifiedUser.IsPassword != PasswordType.Null
                                               || ModifiedUser.IsSecurAdm != 0
                                               || ModifiedUser.PasswordDate != null;
  
  /// <summary>
  /// Returns true only when the entry has a pending change, its main interface is among args, and
  /// its owner id equals ModifiedUser.IsnLclassif. For example, a modified IUserSecur with
  /// IsnLclassif 42, with IUserSecur in args and ModifiedUser 42, gives true.
  /// </summary>
  private bool HasChanges(EntityEntry entityEntry, params Type[] args)
  {
    // Unchanged and detached rows never count as changes.
    if (!entityEntry.State.HasAnyChange())
    {
      return false;
    }
    
    var dataContextMainInterface = entityEntry.Entity.GetDataContextMainInterface();
    
    if (!args.Contains(dataContextMainInterface))
    {
      return false;
    }
    
    var fieldName = SupportedTypes[dataContextMainInterface];
    
    if (fieldName == null)
    {
      return false;
    }
    
    // The owner column is read by name through the keyed indexer and compared as long?, so a null
    // owner only matches a user whose id is also null.
    var fieldValue = (long?)((IKeyedEntity)entityEntry.Entity)[fieldName];
    var userValue = ModifiedUser.IsnLclassif;
    
    return fieldValue == userValue;
  }
  
  /// <summary>
  /// Decides whether the caller may manage ModifiedUser. A new user requires security-admin status;
  /// an existing one requires the Users tech right covering the user's original TechDueDep. The
  /// answer is cached per OriginalModifiedUser, so later calls in the same context skip the
  /// service.
  /// </summary>
  private async Task<bool> IsMyUserAsync(CancellationToken cancellationToken = default)
  {
    bool? isMyUserRight = DeloContext.GetRightsCache("User_IsMyUser_Right", OriginalModifiedUser);

    if (isMyUserRight != null)
    {
      return isMyUserRight.Value;
    }

    // For an existing user the department before this change is used, so the check covers where
    // the user currently sits, not where the change moves them.
    isMyUserRight = ModifiedUserEntry.State == EntityState.Added
      ? await this.UserRightsHelperService.HasSecurityAdminAsync(cancellationToken)
      : await this.UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, OriginalModifiedUser.TechDueDep, cancellationToken);

    DeloContext.SetRightsCache("User_IsMyUser_Right", OriginalModifiedUser, isMyUserRight.Value);

    return isMyUserRight.Value;
  }
  
  /// <summary>
  /// Throws unless the caller holds the Admin absolute right, the Users tech right and the
  /// mode-specific check. Only success is cached, per ModifiedUser and mode, so a passed mode is
  /// not checked again while a failed one throws again on the next call.
  /// </summary>
  private async Task CheckBaseUserRightsAsync(string right, CancellationToken cancellationToken = default)
  {
    var cacheKey = $"User_HasBaseUserRights_{right}";

    if (DeloContext.GetRightsCache(cacheKey, ModifiedUser) != null)
    {
      return;
    }

    if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
    }

    if (!User.HasTechRight(TechRightDelo.Users))
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", TechRightNames.Users);
    }

    bool hasRight;

    if (right == CheckRightsTypeUnlimit)
    {
      // A null department asks for the Users right with no department restriction.
      hasRight = await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, null, cancellationToken);

      if (!hasRight)
      {
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NOT_UNLIMITED_ACCESS");
      }
    }
    else
    {
      // For Mine or any mode UserClFunctions accepts, hasRight is turned into "caller does not
      // manage this user" and then throws. A mode outside these, other than Unlimit, needs only
      // the Admin and Users checks above.
      hasRight = DataContextHelper.UserClFunctions.IsValidCheckRightsType(right) || right == CheckRightsTypeMine;

      if (hasRight)
      {
        hasRight = !await IsMyUserAsync(cancellationToken);
      }

      if (hasRight)
      {
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_CURRENT_USER");
      }
    }

    DeloContext.SetRightsCache(cacheKey, ModifiedUser, true);
  }
  
  /// <summary>
  /// Runs only when the entry is added or the field changed, and skips null or empty values. The
  /// value is split at the column length: the head must match regex and the overflow must be only
  /// spaces and zeros. With length 5 and _mask012, "01201 00" passes (head "01201", tail " 00"),
  /// while "0120110" fails on tail "10".
  /// </summary>
  private static void ValidateRightsString(
    EntityEntry entityEntry, 
    string fieldName, 
    int length, 
    Regex regex)
  {
    if (!entityEntry.IsAddedOrAnyFieldsChanged(fieldName))
    {
      return;
    }
    
    var entity = (IKeyedEntity)entityEntry.Entity;
    var entityName = entity.GetType().Name;
    var fieldValue = (string)entity[fieldName];
    
    if (string.IsNullOrEmpty(fieldValue))
    {
      return;
    }
    
    // Values no longer than the column are checked whole, and their tail is empty.
    var mainValue = fieldValue.Length > length ? fieldValue[..length] : fieldValue;
    var suffix = fieldValue.Length > length ? fieldValue[length..] : string.Empty;
    
    if (regex != null
        && !string.IsNullOrEmpty(mainValue)
        && !regex.IsMatch(mainValue))
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
        "COLUMN_HAS_INVALID_SYMBOLS", ResourceHelper<ResourceManagerWrapperDelo>.GetResource(entityName, fieldName, "_name"), Resources.UserCl_name);
    }

    if (!string.IsNullOrEmpty(suffix)
        && !_mask0.IsMatch(suffix))
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
        "COLUMN_HAS_INVALID_SYMBOLS", ResourceHelper<ResourceManagerWrapperDelo>.GetResource(entityName, fieldName, "_name"), Resources.UserCl_name);
    }
  }
  
  /// <summary>
  /// Requires Due and a 0/1 HomeCard, validates Funclist as a three-state string within its column
  /// length, and requires Due to name an existing department whose CardFlag is True. It then checks
  /// the user's home-card count once per user.
  /// </summary>
  private async Task ValidateUserCardAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    if (entityEntry.Entity is not IUserCard userCard)
    {
      return;
    }

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userCard.Due);
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userCard.HomeCard, NullableBool.False, NullableBool.True);

    var dbModel = await DataContextHelper.GetDbModelAsync(cancellationToken);
    // The column length comes from the database model, so the Funclist check follows the actual
    // schema width.
    var length = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IUserCard), nameof(IUserCard.Funclist));

    ValidateRightsString(entityEntry, nameof(IUserCard.Funclist), length, _mask012);

    var department = await DataContextHelper.GetDepartmentAsync(userCard.Due, cancellationToken);

    if (department == null)
    {
      throw new InvalidOperationException(SystemErrors.UserCardDepartmentDueNotExists);
    }

    if (department.Dep.CardFlag != NullableBool.True)
    {
      throw new InvalidOperationException(SystemErrors.UserCardDepartmentDueIsNotCard);
    }

    // The WaitPass guard runs the home-card count once per user; setting StraightPassed makes the
    // entries of other cards skip it.
    if (DeloContext.GetLogicState(nameof(UserMutationLogic) + "_ValidateHomeCardCount", ModifiedUser) == LogicState.WaitPass)
    {
      var cards = await DataContextHelper.GetCollectionAsync(ModifiedUser, s => s.UserCards, cancellationToken);
      // When every card is being deleted, no home card is required. Otherwise exactly one
      // remaining card must have HomeCard True, so two such cards raise USER_CARDS_HOME_CARD_OVER.
      if (cards.Any(uc => DataContext.Entry(uc).State != EntityState.Deleted))
      {
        var homeCardCount = cards.Count(uc => DataContext.Entry(uc).State != EntityState.Deleted && uc.HomeCard == NullableBool.True);
        
        if (homeCardCount == 0)
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CARDS_HOME_CARD_MISSING");
        }
         
        if (homeCardCount > 1)
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CARDS_HOME_CARD_OVER");
        }
      }
      DeloContext.SetLogicState(nameof(UserMutationLogic) + "_ValidateHomeCardCount", ModifiedUser, LogicState.StraightPassed);
    }
  }
  
  private static void ValidateUserCardDocgroup(EntityEntry entityEntry)
  {
    if (entityEntry.Entity is not IUserCardDocgroup userCardDocgroup)
    {
      return;
    }

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userCardDocgroup.FuncNum);

    var funcNumValues = _testingUserCardsRights.Select(p => (long?)p).ToArray();
    
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userCardDocgroup.FuncNum, funcNumValues);
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userCardDocgroup.Allowed, new long?[] { NullableBool.False, NullableBool.True });
  }
  
  /// <summary>
  /// Checks a user-cabinet link: flag fields must be 0/1, the cabinet's department must resolve,
  /// and the user must own a card whose Due equals that department's DepartmentDue. A cabinet can
  /// therefore only be linked under one of the user's card departments.
  /// </summary>
  private async Task ValidateUserCabinetAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    if (entityEntry.Entity is not IUserCabinet userCabinet)
    {
      return;
    }

    // A new row without a loaded Cabinet navigation must at least carry IsnCabinet, so the
    // reference can be loaded below.
    if (entityEntry.State == EntityState.Added && userCabinet.Cabinet == null)
    {
      ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userCabinet.IsnCabinet);
    }
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userCabinet.HomeCabinet, NullableBool.False, NullableBool.True);
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userCabinet.HideInaccessible, new long?[] { NullableBool.False, NullableBool.True });
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userCabinet.HideInaccessiblePrj, new long?[] { NullableBool.False, NullableBool.True });
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userCabinet.IsAssistant, new long?[] { NullableBool.False, NullableBool.True });

    var cabinet = await DataContextHelper.GetEntityFromReferenceAsync(userCabinet, p => p.Cabinet, cancellationToken);

    var department = await DataContextHelper.GetDepartmentAsync(cabinet.Due, cancellationToken);

    if (department == null)
    {
      throw new InvalidOperationException(string.Format(SystemErrors.CabinetDepartmentIsNull, userCabinet.IsnLclassif));
    }

    // The card is looked up by both owner id and department due; a missing card raises
    // USER_CABINET_HAS_INVALID_USER_CARD.
    var card = await DataContextHelper.GetEntityAsync<IUserCard>(cancellationToken,
      (nameof(IUserCard.IsnLclassif), userCabinet.IsnLclassif),
      (nameof(IUserCard.Due), department.Dep.DepartmentDue));

    if (card == null)
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CABINET_HAS_INVALID_USER_CARD");
    }
  }
  
  /// <summary>
  /// Requires Due and FuncNum. FuncNum must equal one of the tech rights in _userTechListCheck, and
  /// Allowed must be 0 or 1.
  /// </summary>
  private static void ValidateUserTech(EntityEntry entityEntry)
  {
    if (entityEntry.Entity is not IUserTech userTech)
    {
      return;
    }

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userTech.Due);
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userTech.FuncNum);
    
    if (_userTechListCheck.All(utl => (long)utl != userTech.FuncNum))
    {
      throw new InvalidOperationException(string.Format(
        SystemErrors.COLUMN_INVALID,
        Resources.UserTech_FuncNum_name, Resources.UserTech_name));
    }
    
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userTech.Allowed, NullableBool.False, NullableBool.True);
  }
  
  /// <summary>
  /// FuncNum must be a known absolute right and Due is required. SendRegistry rows must carry
  /// Allowed 0/1; any other right may use the "0." department only if it is in
  /// _absoluteRightAllCbx. For example, AddProject on "0." is rejected with
  /// USER_DEP_CAN_NOT_ASSIGN_ROOT_DEPARTMENT.
  /// </summary>
  private static void ValidateUserDep(EntityEntry entityEntry)
  {
    if (entityEntry.Entity is not IUserDep userDep)
    {
      return;
    }

    // Known absolute right numbers as ints, so FuncNum is range-checked after a cast.
    var absoluteRightsValues = AbsoluteRightDelo.GetInstances().Select(p => (int)p).ToArray();

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userDep.FuncNum);
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum((int)userDep.FuncNum, absoluteRightsValues);
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userDep.Due);
    
    if (userDep.FuncNum == (long)AbsoluteRightDelo.SendRegistry)
    {
      ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userDep.Allowed);
      ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userDep.Allowed, new long?[] { NullableBool.False, NullableBool.True });
    }
    else if (!_absoluteRightAllCbx.Contains(userDep.FuncNum.Value) && userDep.Due == "0.")
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_DEP_CAN_NOT_ASSIGN_ROOT_DEPARTMENT");
    }
  }
  
  /// <summary>
  /// Requires FuncNum to be a known absolute right number and requires Due; unlike IUserDep, no
  /// department restriction applies here.
  /// </summary>
  private static void ValidateUserOrganiz(EntityEntry entityEntry)
  {
    if (entityEntry.Entity is not IUserOrganiz userOrganiz)
    {
      return;
    }

    var absoluteRightsValues = AbsoluteRightDelo.GetInstances().Select(p => (int)p).ToArray();

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userOrganiz.FuncNum);
    // The null-forgiving cast relies on the ValidateValueRequired call just before it having
    // rejected a null FuncNum.
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum((int)userOrganiz.FuncNum!, absoluteRightsValues);

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userOrganiz.Due);
  }
  
  /// <summary>
  /// The only function accepted for per-docgroup rights is AddProject, and Allowed must be 0 or 1.
  /// </summary>
  private static void ValidateUserRightDocgroup(EntityEntry entityEntry)
  {
    if (entityEntry.Entity is not IUserRightDocgroup userRightDocgroup)
    {
      return;
    }

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userRightDocgroup.FuncNum);
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userRightDocgroup.FuncNum, new long?[] { (long)AbsoluteRightDelo.AddProject });
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(userRightDocgroup.Allowed, new long?[] { NullableBool.False, NullableBool.True });
  }
  
  /// <summary>
  /// An external login binding needs both its type and its id; ApplyPostLogicAsync checks the pair
  /// for uniqueness.
  /// </summary>
  private static void ValidateUserAuthExternalId(EntityEntry entityEntry)
  {
    if (entityEntry.Entity is not IUserAuthExternalId userExternalId)
    {
      return;
    }

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userExternalId.ExternalType);
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userExternalId.ExternalId);
  }
  
  /// <summary>
  /// Validates the user row in this order: license compliance, enums and the password state, the
  /// format of each rights string, then a branch on ClassifName and Usertype, and finally the
  /// department links for added or modified users.
  /// </summary>
  private async Task ValidateUserClAsync(CancellationToken cancellationToken = default)
  {
    await CheckUserMutationsToComplyWithCountAsync(cancellationToken);

    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(ModifiedUserEntry, nameof(IUserCl.Usertype));
    
    // A negative LoginAttempts is rejected only when the value is new or changed.
    if (ModifiedUserEntry.IsAddedOrAnyFieldsChanged(nameof(IUserCl.LoginAttempts)) && ModifiedUser.LoginAttempts < 0)
    {
      throw new InvalidOperationException(SystemErrors.UserClLoginAttemptsNotValid);
    }
    
    if (ModifiedUserEntry.IsAddedOrAnyFieldsChanged(nameof(IUserCl.IsSecurAdm)))
    {
      ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(ModifiedUser.IsSecurAdm, NullableBool.False, NullableBool.True);
    }
    
    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(ModifiedUserEntry, nameof(IUserCl.IsPassword));
    
    if (ModifiedUserEntry.IsAddedOrAnyFieldsChanged(nameof(IUserCl.IsPassword)))
    {
      // ExpiredPassword may only be set by the user on their own record.
      if (UserId != ModifiedUser.IsnLclassif && ModifiedUser.IsPassword == PasswordType.ExpiredPassword)
      {
        throw new InvalidOperationException(SystemErrors.UserClIsPasswordNotValid);
      }

      if (ModifiedUser.IsPassword == PasswordType.WithPassword)
      {
        // When ChangePass() is false, switching to WithPassword needs a PasswordDate that is
        // present and not later than the current UTC time.
        if (!_sysParms.ChangePass())
        {
          if (ModifiedUser.PasswordDate == null || ModifiedUser.PasswordDate > DateTime.UtcNow)
          {
            throw new InvalidOperationException(SystemErrors.UserClPasswordDateNotValid);
          }
        }
      }
      else if (ModifiedUser.IsPassword == PasswordType.ExpiredPassword)
      {
        if (ModifiedUser.IsnLclassif != UserId)
        {
          throw new InvalidOperationException(SystemErrors.UserClIsPasswordChangedNotByHimself);
        }
      }
    }
    
    var dbModel = await DataContextHelper.GetDbModelAsync(cancellationToken);

    var avSystemsLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IUserCl), nameof(IUserCl.AvSystems));
    
    // Each rights string is checked up to its own column length, with the allowed symbols per
    // field: 0/1 for AvSystems, TechRights, StreamScanRights and ArchiveRigths, and 0/1/2 for
    // DeloRights.
    ValidateRightsString(ModifiedUserEntry, nameof(IUserCl.AvSystems), avSystemsLength, _mask01);
    
    var deloRightsLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IUserCl), nameof(IUserCl.DeloRights));
    
    ValidateRightsString(ModifiedUserEntry, nameof(IUserCl.DeloRights), deloRightsLength, _mask012);
    
    var techRightsLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IUserCl), nameof(IUserCl.TechRights));
    
    ValidateRightsString(ModifiedUserEntry, nameof(IUserCl.TechRights), techRightsLength, _mask01);
    
    var streamScanrightsLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IUserCl), nameof(IUserCl.StreamScanRights));
    
    ValidateRightsString(ModifiedUserEntry, nameof(IUserCl.StreamScanRights), streamScanrightsLength, _mask01);
    
    var archiveRigthsLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IUserCl), nameof(IUserCl.ArchiveRigths));
    
    ValidateRightsString(ModifiedUserEntry, nameof(IUserCl.ArchiveRigths), archiveRigthsLength, _mask01);
    
    // A blank ClassifName marks a logically deleted user. Such a user must have no OracleId,
    // Deleted True, IsPassword Null, and every rights string empty or only spaces and zeros.
    if (ModifiedUser.ClassifName == null || string.IsNullOrWhiteSpace(ModifiedUser.ClassifName))
    {
      if (!string.IsNullOrEmpty(ModifiedUser.OracleId))
      {
        throw new InvalidOperationException(SystemErrors.UserClLogicalDeleteOracleIdNotEmpty);
      }
      
      ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(ModifiedUser.Deleted, new long?[] { NullableBool.True });
      ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(ModifiedUser.IsPassword, new[] { PasswordType.Null });
      
      if (!string.IsNullOrEmpty(ModifiedUser.AvSystems) && !_mask0.IsMatch(ModifiedUser.AvSystems))
      {
        throw new InvalidOperationException(string.Format(SystemErrors.UserClLogicalDeleteRightsFieldNotValid,  Resources.UserCl_AvSystems_name));
      }
      
      if (!string.IsNullOrEmpty(ModifiedUser.DeloRights) && !_mask0.IsMatch(ModifiedUser.DeloRights))
      {
        throw new InvalidOperationException(string.Format(SystemErrors.UserClLogicalDeleteRightsFieldNotValid, Resources.UserCl_DeloRights_name));
      }
      
      if (!string.IsNullOrEmpty(ModifiedUser.TechRights) && !_mask0.IsMatch(ModifiedUser.TechRights))
      {
        throw new InvalidOperationException(string.Format(SystemErrors.UserClLogicalDeleteRightsFieldNotValid, Resources.UserCl_TechRights_name));
      }
      
      if (!string.IsNullOrEmpty(ModifiedUser.StreamScanRights) && !_mask0.IsMatch(ModifiedUser.StreamScanRights))
      {
        throw new InvalidOperationException(string.Format(SystemErrors.UserClLogicalDeleteRightsFieldNotValid, Resources.UserCl_StreamScanRights_name));
      }
      
      if (!string.IsNullOrEmpty(ModifiedUser.ArchiveRigths) && !_mask0.IsMatch(ModifiedUser.ArchiveRigths))
      {
        throw new InvalidOperationException(string.Format(SystemErrors.UserClLogicalDeleteRightsFieldNotValid, Resources.UserCl_ArchiveRigths_name));
      }
    }
    else if (ModifiedUser.Usertype == UserType.User)
    {
      // For a plain user an OracleId is not allowed: setting or changing it throws, and a value
      // that was already stored is cleared.
      if (!string.IsNullOrEmpty(ModifiedUser.OracleId))
      {
        //нельзя редактировать
        if (ModifiedUserEntry.IsAddedOrAnyFieldsChanged(nameof(IUserCl.OracleId)))
        {
          throw new InvalidOperationException(SystemErrors.UserClNoLoginOracleIdNotEmpty);
        }
        ModifiedUser.OracleId = null;
      }
    }
    else
    {
      // For other user types, when OracleId is empty or unchanged and the user is new or renamed,
      // OracleId follows ClassifName. A new user named "operator1" with no OracleId gets OracleId
      // "operator1". OracleId is then required.
      if (string.IsNullOrEmpty(ModifiedUser.OracleId)
          || !ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.OracleId)))
      {
        if (ModifiedUserEntry.State == EntityState.Added || ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.ClassifName)))
        {
          ModifiedUser.OracleId = ModifiedUser.ClassifName;
        }
      }

      ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(ModifiedUser.OracleId);
    }
    
    if (ModifiedUserEntry.State.IsAddOrUpdate())
    {
      var testCompatibility = false;
      
      // TechDueDep must name an existing department that is not a node. Unless Note changes in the
      // same mutation, Note takes that department's name.
      var techDep = await DataContextHelper.GetDepartmentAsync(ModifiedUser.TechDueDep, cancellationToken);
      
      if (ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.TechDueDep)))
      {
        testCompatibility = true;

        if (techDep == null)
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_NOT_EXISTS");
        }

        if (techDep.Dep.IsNode != NullableBool.False)
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_IS_NODE");
        }

        if (!ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.Note)))
        {
          if (techDep == null)
          {
            ModifiedUser.Note = null;
          }
          else
          {
            ModifiedUser.Note = techDep.Dep.ClassifName;
          }
        }
      }

      // DueDep, the associated person, must resolve to a department row that is a node.
      var dueDep = await DataContextHelper.GetDepartmentAsync(ModifiedUser.DueDep, cancellationToken);
      
      if (ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.DueDep)))
      {
        testCompatibility = true;

        if (dueDep == null)
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_NOT_EXISTS");
        }

        if (dueDep.Dep.IsNode != NullableBool.True)
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_ASSOCIATED_PERSON_IS_NOT_NODE");
        }
      }
      
      // When either link changed and both resolve, DueDep's Due must contain TechDueDep's Due as a
      // substring. Tech "0.A." with due "0.A.B." passes; due "0.C.B." fails.
      if (testCompatibility && techDep is not null && dueDep is not null && !dueDep.Dep.Due.Contains(techDep.Dep.Due))
      {
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_ASSOCIATED_PERSON_AND_DEPARTMENT_NOT_EQUAL");
      }
    }
  }
  
  /// <summary>
  /// Only added or modified rows are validated, so deletions skip these checks. A C# switch takes
  /// the first matching case, which sets the order in which interfaces are tested.
  /// </summary>
  private async Task ValidateValuesAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    if (!entityEntry.State.IsAddOrUpdate())
    {
      return;
    }
    
    switch (entityEntry.Entity)
    {
      case IUserCl _:
        await ValidateUserClAsync(cancellationToken);
        break;
      case IUserCard _:
        await ValidateUserCardAsync(entityEntry, cancellationToken);
        break;
      case IUserCabinet _:
        await ValidateUserCabinetAsync(entityEntry, cancellationToken);
        break;
      case IUserCardDocgroup _:
        ValidateUserCardDocgroup(entityEntry);
        break;
      case IUserTech _:
        ValidateUserTech(entityEntry);
        break;
      case IUserSecur userSecur:
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userSecur.Securlevel);
        break;
      case IUserFilesecur userFilesecur:
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userFilesecur.Securlevel);
        break;
      case IUserDocgroupAccess userDocgroupAccess:
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userDocgroupAccess.Due);
        break;
      case IUserDep _:
        ValidateUserDep(entityEntry);
        break;
      case IUserOrganiz _:
        ValidateUserOrganiz(entityEntry);
        break;
      case IUserRightDocgroup _:
        ValidateUserRightDocgroup(entityEntry);
        break;
      // Saved searches and views that are added without a loaded navigation must carry their id.
      case IUserRequest userRequest when entityEntry.State == EntityState.Added && userRequest.SrchRequest == null:
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userRequest.IsnRequest);
        break;
      case IUserView userView when entityEntry.State == EntityState.Added && userView.SrchView == null:
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userView.IsnView);
        break;
      case IUserParms userParms:
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userParms.IsnUserOwner);
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired(userParms.ParmName);
        break;
      case IUserAuthExternalId _:
        ValidateUserAuthExternalId(entityEntry);
        break;
      case INtfyUserEmail ntfyUserEmail:
        // A notification e-mail row may target a department or an organization, but not both.
        if (!string.IsNullOrEmpty(ntfyUserEmail.DueDep) && ntfyUserEmail.IsnOrganiz.HasValue)
        {
          throw new InvalidOperationException(string.Format(
            SystemErrors.COLUMN_FILLED_INVALID_IF_COLUMN,
            Resources.NtfyUserEmail_IsnOrganiz_name, Resources.NtfyUserEmail_name, Resources.NtfyUserEmail_DueDep_name));
        }
        break;
    }
  }
  
  /// <summary>
  /// Runs once per user per logic state. When the user lacks the Admin right, every IUserTech row
  /// for the user is deleted through ExecuteDeleteAsync, which acts on the database at once and
  /// bypasses the change tracker.
  /// </summary>
  private async Task DeleteUserTechesNoAdminReverseAsync(CancellationToken cancellationToken = default)
  {
    if (DeloContext.GetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(DeleteUserTechesNoAdminReverseAsync), ModifiedUser) != LogicState.WaitPass)
    {
      return;
    }
    
    if (!ModifiedUser.HasDeloRight(AbsoluteRightDelo.Admin))
    {
      await DataContext.UserTeches.Where(p => p.IsnLclassif == ModifiedUser.IsnLclassif).ExecuteDeleteAsync(cancellationToken);
    }

    DeloContext.SetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(DeleteUserTechesNoAdminReverseAsync), ModifiedUser, LogicState.ReversePassed);
  }
  
  /// <summary>
  /// Walks rights positions up to the longer of the TechRights length and the highest stored
  /// FuncNum, touching only rights in _userTechListCheck. A '1' flag ensures a "0." row exists; any
  /// other flag, or a missing position, deletes every row of that right. Runs once per user.
  /// </summary>
  private async Task AddOrDeleteUserTechesReverseAsync(CancellationToken cancellationToken = default)
  {
    if (DeloContext.GetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(AddOrDeleteUserTechesReverseAsync), ModifiedUser) != LogicState.WaitPass)
    {
      return;
    }
    
    var list = await DataContextHelper.GetCollectionAsync(ModifiedUser, s => s.UserTeches, cancellationToken);
    
    // Including the highest stored FuncNum makes rows whose number lies beyond the string length
    // get deleted too.
    var maxTech = Math.Max((ModifiedUser.TechRights == null ? 0 : ModifiedUser.TechRights.Length), list.Any() ? list.Max(ut => ut.FuncNum.Value) : 0);

    for (int position = 0; position < maxTech; position++)
    {
      if (_userTechListCheck.Any(utl => ((int)utl - 1) == position))
      {
        if (ModifiedUser.TechRights != null
            && ModifiedUser.TechRights.Length > position
            && ModifiedUser.TechRights[position] == '1')
        {
          // Position 0 is never given an automatic "0." row.
          if (position > 0
              && !list.Any(utl => utl.FuncNum - 1 == position && utl.Due == "0."))
          {
            var item = DataContext.CreateUserTech();
            item.IsnLclassif = ModifiedUser.IsnLclassif;
            item.FuncNum = position + 1;
            item.Due = "0.";
            // When department-specific rows already exist, the new "0." row is created with
            // Allowed False; otherwise it gets True.
            item.Allowed = list.Any(utl => utl.FuncNum - 1 == position
                                                  && utl.Due != "0.")
              ? NullableBool.False
              : NullableBool.True;
            item.ClassifId = GetClsID(position + 1);

            DataContext.SetAddedState(item);
          }
        }
        else
        {
          foreach (var item in list.Where(utl => utl.FuncNum - 1 == position))
          {
            DataContext.SetDeletedState(item);
          }
        }
      }
    }

    DeloContext.SetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(AddOrDeleteUserTechesReverseAsync), ModifiedUser, LogicState.ReversePassed);
  }
  
  /// <summary>
  /// Marks for deletion each IUserDep whose FuncNum the user no longer holds in DeloRights. Runs
  /// once per user per logic state.
  /// </summary>
  private async Task DeleteUserDepsReverseAsync(CancellationToken cancellationToken = default)
  {
    if (DeloContext.GetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(DeleteUserDepsReverseAsync), ModifiedUser) != LogicState.WaitPass)
    {
      return;
    }
    
    var deps = await DataContextHelper.GetCollectionAsync(ModifiedUser, s => s.UserDeps, cancellationToken);
    
    foreach (var dep in deps)
    {
      if (!ModifiedUser.HasDeloRight((int)dep.FuncNum.Value))
      {
        DataContext.SetDeletedState(dep);
      }
    }
    
    DeloContext.SetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(DeleteUserDepsReverseAsync), ModifiedUser, LogicState.ReversePassed);
  }
  
  /// <summary>
  /// Same sync for IUserOrganiz rows: rows for absolute rights the user lost are marked deleted,
  /// once per user.
  /// </summary>
  private async Task DeleteUserOrganizsReverseAsync(CancellationToken cancellationToken = default)
  {
    if (DeloContext.GetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(DeleteUserOrganizsReverseAsync), ModifiedUser) != LogicState.WaitPass)
    {
      return;
    }
    
    var organizs = await DataContextHelper.GetCollectionAsync(ModifiedUser, s => s.UserOrganizs, cancellationToken);
    
    foreach (var organiz in organizs)
    {
      if (!ModifiedUser.HasDeloRight((int)organiz.FuncNum.Value))
      {
        DataContext.SetDeletedState(organiz);
      }
    }
    
    DeloContext.SetLogicState(nameof(IUserDep.UserCl) + '_' + nameof(DeleteUserOrganizsReverseAsync), ModifiedUser, LogicState.ReversePassed);
  }
  
  /// <summary>
  /// Post-save work for a user row. It may copy parameters from owner -99, gives a new user its own
  /// copies of shared lists, saves the user, then syncs tech, department, organization and docgroup
  /// rows as DeloRights or TechRights changed.
  /// </summary>
  private async Task UserClReverseAsync(MutationEntry entityEntry, CancellationToken cancellationToken = default)
  {
    if (entityEntry.Entity is not IUserCl)
    {
      return;
    }
    
    var collection = await DataContextHelper.GetCollectionAsync(
      parentObj: ModifiedUser,
      ex: p => p.UserParms, cancellationToken: cancellationToken);
    
    // Parameters are copied only when the user has none, and either the user is new and
    // TechAdminType is not 1, or TechAdminType is 1 and IsPassword leaves Null for the first time
    // on a user with a non-blank name.
    if (!collection.Any()
        && (entityEntry.State == EntityState.Added && _sysParms.TechAdminType() != 1L
            || entityEntry.State != EntityState.Added && _sysParms.TechAdminType() == 1L && entityEntry.AnyFieldsChanged(nameof(IUserCl.IsPassword)) && OriginalModifiedUser.IsPassword == PasswordType.Null && !string.IsNullOrWhiteSpace(ModifiedUser.ClassifName)))
    {
      await DataContextHelper.CopyUserParmAsync(UserId, -99, ModifiedUser.IsnLclassif!.Value, 2L, cancellationToken);
    }

    if (entityEntry.State == EntityState.Added)
    {
      // Lists owned by -99 with AllFlag True are copied as AllFlag False references, skipping any
      // whose IsnList the new user already points to through RefIsnList.
      var userLists = await DataContext.UserLists.Where(ul => ul.IsnLclassif == -99L && ul.AllFlag == NullableBool.True).AsNoTracking()
        .Where(p => !DataContext.UserLists.Any(ul => ul.IsnLclassif == ModifiedUser.IsnLclassif && ul.RefIsnList == p.IsnList))
        .ToListAsync(cancellationToken);
      
      foreach (var userList in userLists)
      {
        var model = DataContext.CreateUserLists();
        model.IsnLclassif = ModifiedUser.IsnLclassif!.Value;
        model.AllFlag = NullableBool.False;
        model.RefIsnList = userList.IsnList;
        model.ClassifId = userList.ClassifId;
        model.Name = userList.Name;
        model.Weight = userList.Weight;
        
        DataContext.SetAddedState(model);
      }
    }
    
    // The user is saved before the dependent syncs, and the syncs read the user's now-current
    // rights.
    await DataContextHelper.UserSaveAsync(ModifiedUser!.IsnLclassif!.Value, cancellationToken);

    if (entityEntry.State == EntityState.Added || entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(IUserCl.DeloRights)))
    {
      // The Admin-based tech wipe runs before AddOrDeleteUserTechesReverseAsync; for a non-admin,
      // the sync then sees the tracked rows.
      await DeleteUserTechesNoAdminReverseAsync(cancellationToken);
      await DeleteUserDepsReverseAsync(cancellationToken);
      await DeleteUserOrganizsReverseAsync(cancellationToken);
    }
    
    if (entityEntry.State == EntityState.Added || entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(IUserCl.TechRights)))
    {
      await AddOrDeleteUserTechesReverseAsync(cancellationToken);
    }
    
    if (entityEntry.State == EntityState.Added || entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(IUserCl.DeloRights)))
    {
      await AddUserRightDocgroupsReverseAsync(cancellationToken);
    }
    
    // Switching an existing user to the plain User type deletes that user's external login
    // bindings directly in the database.
    if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(IUserCl.Usertype)) && ModifiedUser.Usertype == UserType.User)
    {
      await DataContext.UserAuthExternalIds
        .Where(p => p.IsnLclassif == ModifiedUser.IsnLclassif)
        .ExecuteDeleteAsync(cancellationToken);
    }
  }
  
  /// <summary>
  /// Keeps docgroup rows in line with a card's rights. For each right in _testingUserCardsRights, a
  /// '0' on the card deletes all its docgroup rows; any other character ensures a "0." row exists,
  /// added with Allowed False. Deleted cards are skipped.
  /// </summary>
  private async Task UserCardReverseAsync(MutationEntry entityEntry, CancellationToken cancellationToken = default)
  {
    if (entityEntry.Entity is not IUserCard userCard)
    {
      return;
    }

    if (!entityEntry.State.IsAddOrUpdate())
    {
      return;
    }

    var docgroups = await DataContextHelper.GetUserCardDocgroupListAsync(userCard, cancellationToken);
    
    foreach (var item in _testingUserCardsRights)
    {
      if (userCard.GetRight(item) == '0')
      {
        foreach (var wucdg in docgroups.Where(wucdg => wucdg.FuncNum == (int)item ))
        {
          DataContext.SetDeletedState(wucdg);
        }
      }
      else if (!docgroups.Any(wucdg => wucdg.FuncNum == (int)item && wucdg.Due == "0."))
      {
        var newWucdg = DataContext.CreateUserCardDocgroup();
        newWucdg.Due = "0.";
        newWucdg.IsnLclassif = userCard.IsnLclassif;
        newWucdg.DueCard = userCard.Due;
        newWucdg.FuncNum = (long)item;
        newWucdg.Allowed = NullableBool.False;
        DataContext.SetAddedState(newWucdg);
      }
    }
  }
  
  /// <summary>
  /// A "0." row for a right in _absoluteRightAllCbx needs the Unlimit check, except for a new row
  /// whose Allowed is not True. Any other row needs the Users tech right for its Due; a
  /// SendRegistry row is exempt unless Allowed changed to True.
  /// </summary>
  private async Task CheckUserDepRightsAsync(IUserDep userDep, CancellationToken cancellationToken = default)
  {
    if (userDep.Due == "0." &&
        _absoluteRightAllCbx.Contains(userDep.FuncNum.Value))
    {
      if (DataContext.Entry(userDep).State != EntityState.Added || userDep.Allowed == NullableBool.True)
      {
        await CheckBaseUserRightsAsync(CheckRightsTypeUnlimit, cancellationToken);
      }
    }
    else if (!await this.UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, userDep.Due, cancellationToken) &&
             (userDep.FuncNum != (long)AbsoluteRightDelo.SendRegistry ||
              DataContext.Entry(userDep).AnyFieldsChanged(nameof(IUserDep.Allowed)) &&
              userDep.Allowed == NullableBool.True))
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>(userDep.FuncNum == (long)AbsoluteRightDelo.SendRegistry
        ? "USER_CL_NO_RIGHT_DEP_SEND_REGISTRY"
        : "USER_CL_NO_RIGHT_DEP_ABSOLUTE_RIGHT");
    }
  }
  
  protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    // Child entries resolve their user through the UserCl reference, so all the user-based checks
    // also apply to rows such as cards or tech rights.
    if (entityEntry.Entity is IUserCl modifiedUser)
    {
      ModifiedUser = modifiedUser;
      IsUser = true;
    }
    else
    {
      var modifiedUserStub = (IKeyedEntity)entityEntry.Entity;
      ModifiedUser = await DataContextHelper.GetEntityFromReferenceAsync<IUserCl>(nameof(IUserDep.UserCl), modifiedUserStub, cancellationToken);
    }
        
    ModifiedUserEntry = DataContext.Entry(ModifiedUser);
    OriginalModifiedUser = DataContextHelper.GetOriginalEntity(ModifiedUser);
    
    if (entityEntry.Entity is IUserCl
        || entityEntry.Entity is IUserCard)
    {
      // IUserCl and IUserCard entries are queued as base entries; ApplyLogicReverseAsync processes
      // the first base entry it finds.
      Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues));
    }
    
    _sysParms = await DataContextHelper.GetSysParmsAsync(cancellationToken);
    
    await ValidateValuesAsync(entityEntry, cancellationToken);
  }
  
  protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    // Deleting a user record is always refused, even when the change comes through a child row.
    if (ModifiedUserEntry.State == EntityState.Deleted)
    {
      throw new InvalidOperationException(SystemErrors.UserClDeleteException);
    }
    
    // UserId 0 skips every rights check below.
    if (UserId == 0)
    {
      return;
    }

    // Logical deletion by blanking ClassifName needs security-admin status and then skips all
    // other checks.
    if (ModifiedUserEntry.State == EntityState.Modified
        && ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.ClassifName))
        && string.IsNullOrWhiteSpace(ModifiedUser.ClassifName))
    {
      if (IsUser && !await this.UserRightsHelperService.HasSecurityAdminAsync(cancellationToken))
      {
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_LOGIC_DELETE");
      }
      return;
    }

    // Creating a user requires security admin. Under TechAdminType, the create also may not set
    // non-default security fields, filled rights strings, or rows in the restricted child
    // collections.
    if (IsUser && ModifiedUserEntry.State == EntityState.Added)
    {
      if (!await this.UserRightsHelperService.HasSecurityAdminAsync(cancellationToken))
      {
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_CREATE");
      }
      
      if (await this.UserRightsHelperService.TechAdminTypeAsync(cancellationToken) &&
          (AnyNonEditableFieldChanged() || _nonEditableFieldsForCreateWithMask.Any(IsRightsFieldFilled) ||
           DataContextHelper.HasChangesInCollections(entityEntry, false, _nonEditableSubtypesForCreate)))
      {
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_HAS_NON_EDITABLE_FIELDS_ON_CREATE");
      }
    }
    else
    {
      bool has;
      
      // Once the shortcut flag below is stored in Context.UserData, all later entries in the same
      // context return here without further checks.
      if (Context.UserData.ContainsKey("User_IsUserAdmin_Right"))
        return;

      // The shortcut applies only to a security admin under TechAdminType who turns the user into
      // a plain user with no password, changes no other field, and leaves every collection
      // unchanged.
      if (IsUser && ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.Usertype), nameof(IUserCl.IsPassword)) && ModifiedUser.Usertype == UserType.User && ModifiedUser.IsPassword == PasswordType.Null)
      {
        has = await this.UserRightsHelperService.HasSecurityAdminAsync(cancellationToken);
      }
      else
      {
        has = false;
      }

      if (has)
      {
        has = await this.UserRightsHelperService.TechAdminTypeAsync(cancellationToken);
      }
      
      if (has && !ModifiedUserEntry.AnyFieldsChangedExceptOf(nameof(IUserCl.Usertype), nameof(IUserCl.IsPassword)) &&
          !DataContextHelper.HasChangesInCollections(ModifiedUserEntry, true))
      {
        Context.UserData.Add("User_IsUserAdmin_Right", true);
        return;
      }
      
      // Changes to key user fields, or to protected child rows, need the Mine check. Password
      // fields are exempt when users set their own IsPassword to ExpiredPassword while
      // ChangePass() is true.
      if (IsUser &&
          (ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.Usertype), nameof(IUserCl.AvSystems),
             nameof(IUserCl.AdmSystems), nameof(IUserCl.Deleted),
             nameof(IUserCl.StreamScanRights), nameof(IUserCl.ArchiveRigths), nameof(IUserCl.Note),
             nameof(IUserCl.Note2), nameof(IUserCl.TechDueDep), nameof(IUserCl.DueDep)) ||
           (ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.IsPassword), nameof(IUserCl.PasswordDate)) &&
            !(UserId == ModifiedUser.IsnLclassif && ModifiedUser.IsPassword == PasswordType.ExpiredPassword && _sysParms.ChangePass()))) ||
          !IsUser &&
          (HasChanges(entityEntry, typeof(IUserSecur), typeof(IUserFilesecur), typeof(IUserDocgroupAccess),
             typeof(INtfyUserEmail)) || HasChanges(entityEntry, typeof(IUserAuthExternalId))))
      {
        // Users editing their own notification e-mails need ManageNotifications or the Mine check;
        // a failed Mine check is reported as a missing ManageNotifications right.
        if (entityEntry.Entity is INtfyUserEmail ne && ne.IsnUser == UserId)
        {
          if (!User.HasDeloRight(AbsoluteRightDelo.ManageNotifications))
          {
            try
            {
              await CheckBaseUserRightsAsync(CheckRightsTypeMine, cancellationToken);
            }
            catch (BusinessLogicException)
            {
              throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.ManageNotifications);
            }
          }
        }
        else
        {
          await CheckBaseUserRightsAsync(CheckRightsTypeMine, cancellationToken);
        }
        
        if (IsUser)
        {
          // Moving a user to another TechDueDep or DueDep also requires the Users tech right over
          // the target department.
          if (ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.TechDueDep)) &&
              !await this.UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, ModifiedUser.TechDueDep, cancellationToken))
          {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_TECH_DUE_DEP");
          }
          
          if (ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.DueDep)) &&
              !await this.UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, ModifiedUser.DueDep, cancellationToken))
          {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_DUE_DEP");
          }
        }
      }
      
      if (!IsUser && HasChanges(entityEntry, typeof(IUserRightDocgroup)))
      {
        await CheckBaseUserRightsAsync(DataContextHelper.UserClFunctions.GetCheckRightsType(), cancellationToken);
      }
      
      // Changes to TechRights, IUserTech or IUserOrganiz need the Unlimit check.
      if (IsUser && ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.TechRights))
          || !IsUser && HasChanges(entityEntry, typeof(IUserTech), typeof(IUserOrganiz)))
      {
        await CheckBaseUserRightsAsync(CheckRightsTypeUnlimit, cancellationToken);
      }
      
      var clearAbsoluteRightsList = new List<long>(0);
      
      if (IsUser && ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.DeloRights)))
      {
        // A DeloRights change granting or removing any right in _rightsMine needs the Mine check.
        if (_rightsMine.Any(IsMineRightChanged))
        {
          await CheckBaseUserRightsAsync(CheckRightsTypeMine, cancellationToken);
        }
        
        var rights = DataContextHelper.UserClFunctions.GetUnlimitZoneOfAbsoluteRights(_unlimitZoneOfAbsoluteRights);
        
        // When an unlimit-zone right flips, the Unlimit check covers the whole change. Otherwise
        // the remaining right numbers are scanned for flips.
        if (rights.Any(IsUnlimitRightChanged))
        {
          await CheckBaseUserRightsAsync(CheckRightsTypeUnlimit, cancellationToken);
        }
        else
        {
          var dbModel = await DataContextHelper.GetDbModelAsync(cancellationToken);
          // Scanned numbers run from 1 to the column length plus one, minus the unlimit set; a
          // length of 60 scans 1..61.
          var length = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IUserCl), nameof(IUserCl.DeloRights)) + 1;
          var changedRights = Enumerable.Range(1, length).Except(rights.Select(p => (int)p).ToArray())
            .Where(IsRightNumberChanged);
          
          if (changedRights.Any())
          {
            await CheckBaseUserRightsAsync(DataContextHelper.UserClFunctions.GetCheckRightsType(), cancellationToken);
            
            if (!await IsMyUserAsync(cancellationToken))
            {
              // When the caller does not manage the user, changed rights the caller lacks are
              // collected, and their department rows are re-checked below.
              clearAbsoluteRightsList = changedRights.Where(CurrentUserLacksRight).Select(p => (long)p).ToList();
            }
          }
        }
      }

      if (clearAbsoluteRightsList.Any())
      {
        await CheckBaseUserRightsAsync(DataContextHelper.UserClFunctions.GetCheckRightsType(), cancellationToken);
        
        var deps = await DataContextHelper.GetCollectionAsync(ModifiedUser, s => s.UserDeps, cancellationToken);
        
        // Rows with pending changes are skipped in the loop below; the IUserDep branch further
        // down checks an IUserDep when that row is the entry.
        var userDepsCT = DataContext.ChangeTracker
          .Get<IUserDep>(p => p.State.HasAnyChange()).ToList();
        
        foreach (var dep in deps.Where(ud => clearAbsoluteRightsList.Contains(ud.FuncNum.Value)))
        {
          if (!userDepsCT.Any(p => p.IsnLclassif == dep.IsnLclassif && p.Due == dep.Due && p.FuncNum == dep.FuncNum))
          {
            await CheckUserDepRightsAsync(dep, cancellationToken);
          }
        }
      }
      
      if (entityEntry.Entity is IUserDep userDep && entityEntry.State.HasAnyChange())
      {
        await CheckBaseUserRightsAsync(DataContextHelper.UserClFunctions.GetCheckRightsType(), cancellationToken);
        
        // A modification that changes only Weight skips the per-row department check.
        if (entityEntry.State.IsAddOrDelete() || (entityEntry.State == EntityState.Modified &&
                                              entityEntry.AnyFieldsChangedExceptOf(nameof(IUserDep.Weight))))
        {
          await CheckUserDepRightsAsync(userDep, cancellationToken);
        }
      }
      
      if (entityEntry.Entity is IUserCard userCard && entityEntry.State.HasAnyChange())
      {
        await CheckBaseUserRightsAsync(DataContextHelper.UserClFunctions.GetCheckRightsType(), cancellationToken);
        
        // Changing any card needs the Users tech right over the card's department.
        if (!await this.UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, userCard.Due, cancellationToken))
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_USER_CARD");
        }
      }
      
      // Editing another user's parameters, searches, views, controls or certificates needs Admin,
      // Users, and the Users right over that user's TechDueDep.
      if (!IsUser
          && UserId != ModifiedUser.IsnLclassif
          && HasChanges(entityEntry, typeof(IUserParms), typeof(IUserRequest), typeof(IUserView), typeof(ISttextControl), typeof(IUserCertificate)))
      {
        if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_ADMIN_OTHER_USER");
        }

        if (!User.HasTechRight(TechRightDelo.Users))
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_OTHER_USER", TechRightNames.Users);
        }

        if (!await this.UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, ModifiedUser.TechDueDep, cancellationToken))
        {
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_NO_RIGHT_CURRENT_USER");
        }
      }
    }
  }
  
  protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    if (entityEntry.State == EntityState.Added)
    {
      if (entityEntry.Entity is IUserCl userCl)
      {
        // New keys come from database sequences, so the ids of new users and certificate profiles
        // are set here.
        userCl.IsnLclassif = await DataContextHelper.GetSeqAsync("seq_user_cl", cancellationToken);
      }
      
      if (entityEntry.Entity is IUserCertProfile certificateProfile)
      {
        certificateProfile.IsnCertProfile = await DataContextHelper.GetSeqAsync("seq_user_cert_profile", cancellationToken);
      }
    }
    
    if (entityEntry.Entity is IUserCl && !ModifiedUser.HasDeloRight(AbsoluteRightDelo.Admin) && ModifiedUser.TechRights != null)
    {
      if (ModifiedUser.TechRights.Contains("0") || ModifiedUser.TechRights.Contains("1"))
      {
        // A non-admin keeps no tech flags: every '0' and '1' becomes a space, so the length is
        // kept and "0110" becomes four spaces.
        ModifiedUser.TechRights = ModifiedUser.TechRights.Replace("0", " ").Replace("1", " ");
      }
    }
    
    if (entityEntry.State.HasAnyChange()
        && entityEntry.Entity is IUserParms userParms)
    {
      if (entityEntry.State == EntityState.Deleted && Convert.ToInt64(entityEntry.OriginalValues[nameof(IUserParms.IsnUserOwner)]) == -99L)
      {
        // Deleting a parameter row owned by -99 is cancelled by resetting the entry to Unchanged.
        entityEntry.State = EntityState.Unchanged;
      }

      var collection = await DataContextHelper.GetCollectionAsync(ModifiedUser, s => s.UserParms, cancellationToken);
      
      // Saving CLASSIF_WEB_SUGGESTION is cancelled when a CATEGORY parameter in the same change
      // gets a non-empty value for the first time, that is, it is added or its original value was
      // empty.
      if (entityEntry.State.IsAddOrUpdate() && 
          userParms.ParmName == "CLASSIF_WEB_SUGGESTION" && 
          collection.Any(up => up.ParmName == "CATEGORY" && !string.IsNullOrEmpty(up.ParmValue) && DataContext.Entry(up).State.IsAddOrUpdate() && (DataContext.Entry(up).State == EntityState.Added || string.IsNullOrEmpty((string)DataContext.Entry(up).OriginalValues[nameof(IUserParms.ParmValue)]))))
      {
        entityEntry.State = EntityState.Unchanged;
      }
    }

    if (entityEntry.State.IsAddOrUpdate() && entityEntry.Entity is IUserAuthExternalId)
    {
      // An ExternalId and ExternalType pair may belong to only one binding.
      if (await DataContextHelper.EntityHasDoubleValueAsync<IUserAuthExternalId>(entityEntry, cancellationToken, 
        nameof(IUserAuthExternalId.ExternalId),
        nameof(IUserAuthExternalId.ExternalType)))
      {
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_AUTH_EXTERNAL_ID_EXISTS");
      }
    }
    
    // A non-null DueDep may be linked to only one user.
    if (entityEntry.Entity is IUserCl && entityEntry.IsAddedOrAnyFieldsChanged(nameof(IUserCl.DueDep)) && ModifiedUser.DueDep != null)
    {
      if (await DataContextHelper.EntityHasDoubleValueAsync<IUserCl>(entityEntry, cancellationToken,
        nameof(IUserCl.DueDep)))
      {
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("USER_CL_DUE_DEP_EXISTS");
      }
    }
  }
  
  /// <summary>
  /// A new user with no Weight gets its own IsnLclassif as weight. ApplyPostLogicAsync fills that
  /// value from seq_user_cl; if it is still null, Weight stays null.
  /// </summary>
  public override Task ApplyLogicAfterAsync(EntityEntry entityEntry, CancellationToken cancellationToken)
  {
    if (IsUser
        && entityEntry.State == EntityState.Added
        && ModifiedUser.Weight == null)
    {
      ModifiedUser.Weight = ModifiedUser.IsnLclassif;
    }

    return Task.CompletedTask;
  }
  
  public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
  {
    // Only the first base entry is processed; with none, nothing is synced or saved.
    var entry = Entries.FirstOrDefault(p => p.IsBase);
    
    if (entry == null)
    {
      return;
    }
    
    switch (entry.Entity)
    {
      case IUserCl _:
        await UserClReverseAsync(entry, cancellationToken);
        break;
      case IUserTech _:
        // Added or updated tech rows first go through the Admin-based wipe; the sync to TechRights
        // runs for any state.
        if (entry.State.IsAddOrUpdate())
        {
          await DeleteUserTechesNoAdminReverseAsync(cancellationToken);
        }
        await AddOrDeleteUserTechesReverseAsync(cancellationToken);
        break;
      case IUserDep _ when entry.State.IsAddOrUpdate():
        await DeleteUserDepsReverseAsync(cancellationToken);
        break;
      case IUserOrganiz _ when entry.State.IsAddOrUpdate():
        await DeleteUserOrganizsReverseAsync(cancellationToken);
        break;
      case IUserRightDocgroup _ when entry.State.IsUpdateOrDelete():
        await AddUserRightDocgroupsReverseAsync(cancellationToken);
        break;
      case IUserCard card:
        await UserCardReverseAsync(entry, cancellationToken);
        break;
    }
    
    // Runs whenever a base entry exists, even if no case matched, so rows queued by the syncs are
    // written.
    await SaveChangesAsync(cancellationToken: cancellationToken);
  }
  
  /// <summary>
  /// Checks the license only when the last license check was not Valid. A new user is always
  /// checked; a modified one only when AvSystems changes or Deleted changes while the user stays or
  /// becomes undeleted.
  /// </summary>
  private async Task CheckUserMutationsToComplyWithCountAsync(CancellationToken cancellationToken)
  {
    var licenseResult = await _complianceChecker.GetLastCheckResultAsync(cancellationToken);
    if (licenseResult.Status == LicenseValidationStatus.Valid)
    {
      return;
    }
    
    switch (ModifiedUserEntry.State)
    {
      case EntityState.Modified:
        if (ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.AvSystems)) && ModifiedUser.Deleted == NullableBool.False)
        {
          await CheckAvSystemsForLicenseComplianceAsync(cancellationToken);
        }
        else if (ModifiedUserEntry.AnyFieldsChanged(nameof(IUserCl.Deleted)) && ModifiedUser.Deleted == NullableBool.False)
        {
          await CheckAvSystemsForLicenseComplianceAsync(cancellationToken);
        }    
        break;
        
      case EntityState.Added:
        await CheckAvSystemsForLicenseComplianceAsync(cancellationToken);
        break;
    }
  }

  /// <summary>
  /// Compares the old and new AvSystems, both padded to 64 with '0'. Each position that goes from
  /// '0' or space to any other symbol must map to a personal subsystem whose option is in the
  /// license. Non-Absolute options must not be expired or over their user count. Old "10" to new
  /// "11" checks position 2.
  /// </summary>
  private async Task CheckAvSystemsForLicenseComplianceAsync(CancellationToken cancellationToken)
  {
    var licenseResult = await _complianceChecker.GetLastCheckResultAsync(cancellationToken);
    
    // A new or restored user is compared against all zeros, so every subsystem it holds is
    // checked.
    var oldAvSystems = ModifiedUserEntry.State == EntityState.Added || IsUserRestored()
      ? new string('0', 64)
      : (string)ModifiedUserEntry.OriginalValues[nameof(IUserCl.AvSystems)];
    
    oldAvSystems = oldAvSystems.PadRight(64, '0');
    var newAvSystems = ((string)ModifiedUserEntry.CurrentValues[nameof(IUserCl.AvSystems)]).PadRight(64, '0');

    var charsToCheck = new[] { '0', ' ' }; //0 or space

    for (int i = 0; i < oldAvSystems.Length; i++)
    {
      if (charsToCheck.Contains(oldAvSystems[i]) && !charsToCheck.Contains(newAvSystems[i]))
      {
        var position = i + 1;
        
        var licOption = SubSystemBase.GetInstances()
          .Where(p => p.IsPersonal)
          .SingleOrDefault(p => (int)p == position);
        
        // A newly granted position that maps to no personal subsystem is rejected outright.
        if (licOption == null)
        {//не должно быть такого кейса. но нужно его поймать, если программисты что-то изменяли в коде или если есть ошибки в записях AvSystems и DeloOption
          throw new InvalidOperationException(string.Format(SystemErrors.UnknownDeloOption, position));
        }
        
        //проверка на присутствие опции в лицензии
        var option = licenseResult.LicenseInfo?.Options
          ?.FirstOrDefault(o => o.Code == licOption.Code);
        
        if (option == null)
        {
          // должна быть опция в лицензии, но ее нет
          throw new LicenseException(string.Format(SystemErrors.LicenseOptionIsAbsent, licOption.Code));
        }

        if (option.LicenseType != LicenseType.Absolute)
        {
          if (option.IsDateExpired())
          {//лицензия устатрела
            throw new LicenseException(Briraria.Platform.Licensing.Localization.LicenseLoc.LicenseExpired);
          }
          
          if (await CountExceededForPersonalLicenseTypeAsync(option, cancellationToken))
          {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LicenseOptionUserCountExceed", option.Name);
          }
        }
      }
    }
  }

  /// <summary>
  /// Applies only to Number options with a Count. It counts undeleted users whose AvSystems is
  /// longer than the subsystem position and holds '1' at index position-1. With Count 10 and 11
  /// such users, the count is exceeded.
  /// </summary>
  private async Task<bool> CountExceededForPersonalLicenseTypeAsync(LicenseOptionWrapper option, CancellationToken cancellationToken = default)
  {
    if (option.LicenseType != LicenseType.Number || option.Count == null) return false;

    var licOption = SubSystemBase
                                .GetInstances()
                                .Where(p => p.IsPersonal)
                                .SingleOrDefault(p => p.Code == option.Code);
    
    if (licOption == null) return false;

    int position = (int)licOption;

    var count = await DataContext.UserCls
      .Where(u => u.Deleted == 0 && (u.AvSystems.Length > position && u.AvSystems.Substring(position - 1, 1) == "1"))
      .CountAsync(cancellationToken);

    return option.Count < count;
  }

  /// <summary>
  /// True only for a modified user whose Deleted goes from True to False.
  /// </summary>
  private bool IsUserRestored()
  {
    var originalDeleted = ModifiedUserEntry.OriginalValues[nameof(IUserCl.Deleted)] as long?;
    var currentDeleted = ModifiedUserEntry.CurrentValues[nameof(IUserCl.Deleted)] as long?;

    return ModifiedUserEntry.State == EntityState.Modified &&
           originalDeleted == NullableBool.True &&
           currentDeleted == NullableBool.False;
  }
  
  /// <summary>
  /// Reads the rights string by name; it counts as filled when it is non-empty and holds any symbol
  /// other than space or '0'.
  /// </summary>
  private bool IsRightsFieldFilled(string field) => !string.IsNullOrEmpty((string)ModifiedUser[field]) && !_mask0.IsMatch((string)ModifiedUser[field]);
  
  /// <summary>
  /// A right counts as changed when a new user holds it, or when its flag differs from the original
  /// user's.
  /// </summary>
  private bool IsMineRightChanged(AbsoluteRightBase right) => (ModifiedUserEntry.State == EntityState.Added && ModifiedUser.HasDeloRight(right))
                                               || (ModifiedUser.HasDeloRight(right) != OriginalModifiedUser.HasDeloRight(right));
  
  private bool IsUnlimitRightChanged(AbsoluteRightBase right) => (ModifiedUserEntry.State == EntityState.Added && ModifiedUser.HasDeloRight(right))
                                               || (ModifiedUser.HasDeloRight(right) != OriginalModifiedUser.HasDeloRight(right));
  
  /// <summary>
  /// Same test by right number, used to scan every DeloRights position.
  /// </summary>
  private bool IsRightNumberChanged(int right) => (ModifiedUserEntry.State == EntityState.Added && ModifiedUser.HasDeloRight(right))
                                 || (ModifiedUser.HasDeloRight(right) != OriginalModifiedUser.HasDeloRight(right));
  
  /// <summary>
  /// Tests the caller's own DeloRights, not the modified user's.
  /// </summary>
  private bool CurrentUserLacksRight(int right) => !User.HasDeloRight(right);
}

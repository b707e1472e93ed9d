/*
 * Applies business logic to tracked EF Core changes on user lists and their list items. Pre-logic
 * stores the affected list in UserList, which every later step reads, so it must run first.
 * CheckRightsAsync allows a change by returning and denies it by throwing, and it caches its
 * decisions in DeloContext under string keys so repeated entries in one change set skip the work.
 * Post-logic fills defaults, validates fields, and deletes list rows through
 * DataContextHelper.DeleteClassifAsync, detaching what that call removed. Reverse logic can then
 * add per-user child lists and save them.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Linq;
using System.Linq.Expressions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class UserListsMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Entity interfaces this logic handles: lists themselves and their items.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>()
        {
            typeof(IUserLists),
            typeof(IListItems),
        };

        #region Protected Fields

        /// <summary>
        /// The list being mutated, or for an item entry the list the item belongs to; shared by all
        /// steps of one mutation.
        /// </summary>
        protected IUserLists UserList;

        #endregion Protected Fields

        #region Constructors

        // ReSharper disable once SuggestBaseTypeForParameter
        public UserListsMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        #endregion Constructors

        #region Methods

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.Entity is IUserLists list)
            {
                UserList = list;
                // Only list entries are recorded as the base entry, so ApplyLogicReverseAsync has
                // nothing to act on when only items changed.
                Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues));
            }
            if (entityEntry.Entity is IListItems listItem)
            {
                // For an item, the owning list is resolved through its UserLists reference so
                // rights and rules are judged on the list.
                var userList = await DataContextHelper.GetEntityFromReferenceAsync(listItem, (IListItems li) => li.UserLists, cancellationToken);
                UserList = userList;
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The list's own entry, not entityEntry, supplies the Added/Modified/Deleted state
            // used below, even when an item is being checked.
            var userListEntry = DataContext.Entry(UserList);
            // Set at the end of this method once a list entity passed, so later checks for the
            // same list in this context return at once.
            if (DeloContext.GetLogicState("UserListsMutationLogic_SkipTestRightsUserLists", UserList) == LogicState.StraightPassed)
            {
                return;
            }

            bool isAdmin = User.HasDeloRight(AbsoluteRightDelo.Admin);

            // Lists with IsnLclassif of -99 need the admin right plus the CommonLists tech right,
            // and no further checks apply.
            if (UserList.IsnLclassif == -99)
            {
                if (!isAdmin)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
                }

                if (!User.HasTechRight(TechRightDelo.CommonLists))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.CommonLists);
                }
                return;
            }

            bool? testRightsAll;
            // Holds the result of the unscoped Users tech-right check cached further down; true
            // lets every later check pass.
            testRightsAll = DeloContext.GetRightsCache("UserListsMutationLogic_SkipTestRightsAsAdmin", "UserListsMutationLogic_SkipTestRightsAsAdmin");
            if (testRightsAll == true)
            {
                return;
            }

            // Branch for a list whose IsnLclassif is neither 0 nor the current user.
            if (UserList.IsnLclassif != 0 && UserList.IsnLclassif != UserId)
            {
                // A list counts as a child when its IsnList differs from RefIsnList, or when its
                // ParentUserList is set and is another list.
                if (UserList.IsnList != UserList.RefIsnList || UserList.ParentUserList != null && UserList.ParentUserList != UserList)
                {
                    var parentList = await DataContextHelper.GetEntityFromReferenceAsync(UserList, (IUserLists p) => p.ParentUserList, cancellationToken);
                    testRightsAll = DeloContext.GetRightsCache("UserListsMutationLogic_SkipTestRights", parentList);
                    if (testRightsAll == true)
                    {
                        return;
                    }

                    // A missing parent or a parent owned by the current user allows the change;
                    // the result is cached per parent so sibling entries skip this.
                    if (parentList == null || parentList.IsnLclassif == UserId)
                    {
                        DeloContext.SetRightsCache("UserListsMutationLogic_SkipTestRights", parentList, true);
                        return;
                    }

                    // Adding or deleting a child while its parent is itself being deleted in the
                    // same change set is allowed.
                    if (userListEntry.State.IsAddOrDelete() && parentList != null && DataContext.Entry(parentList).State == EntityState.Deleted)
                    {
                        DeloContext.SetRightsCache("UserListsMutationLogic_SkipTestRights", parentList, true);
                        return;
                    }

                    if (parentList.IsnLclassif == -99)
                    {
                        if (!isAdmin)
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
                        }
                        
                        if (!User.HasTechRight(TechRightDelo.Users))
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.Users);
                        }
                        DeloContext.SetRightsCache("UserListsMutationLogic_SkipTestRights", parentList, true);
                        return;
                    }
                }
                else
                {
                    // For another user's root list, looks for the current user's list whose
                    // RefIsnList points to it; its CanDelete permits deleting the root, and its
                    // CanEdit permits any change to items.
                    var parentCanChange = await DataContextHelper.GetFirstEntityAsync<IUserLists>(cancellationToken, ("RefIsnList", UserList.IsnList), ("IsnLclassif", UserId));
                    if (parentCanChange != null)
                    {
                        var state = userListEntry.State;
                        if (parentCanChange.CanDelete == 1 && state == EntityState.Deleted ||
                            parentCanChange.CanEdit == 1 && entityEntry.Entity is IListItems && entityEntry.State.HasAnyChange())
                        {
                            return;
                        }
                    }
                }
                // Any case not allowed above needs the admin right and the Users tech right.
                if (!isAdmin)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
                }
                if (!User.HasTechRight(TechRightDelo.Users))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.Users);
                }

                // True for a root list, or for a child that is not added and whose update does not
                // switch CanEdit or CanDelete from 0. Example: a child updated with CanEdit going
                // from 0 to 1 makes this false, so the check falls through to the next block.
                if (UserList.IsnList == UserList.RefIsnList || (userListEntry.State != EntityState.Added
                    && (userListEntry.State != EntityState.Modified
                        || (!userListEntry.AnyFieldsChanged(nameof(IUserLists.CanEdit)) || Convert.ToInt64(userListEntry.OriginalValues[nameof(IUserLists.CanEdit)]) != 0)
                        && (!userListEntry.AnyFieldsChanged(nameof(IUserLists.CanDelete)) || Convert.ToInt64(userListEntry.OriginalValues[nameof(IUserLists.CanDelete)]) != 0))))
                {
                    // The Users right is then checked against the current user's TechDueDep.
                    if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, User.UserCl.TechDueDep, cancellationToken))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", TechRightNames.Users);
                    }
                    return;
                }
            }

            // Also reached for lists owned by the current user or with IsnLclassif 0.
            if (UserList.IsnList != UserList.RefIsnList || (UserList.ParentUserList != null && UserList.ParentUserList != UserList))
            {
                var parentList = await DataContextHelper.GetEntityFromReferenceAsync(UserList, (IUserLists p) => p.ParentUserList, cancellationToken);
                testRightsAll = DeloContext.GetRightsCache("UserListsMutationLogic_SkipTestRights", parentList);
                if (testRightsAll == true)
                {
                    return;
                }

                // A child with no resolvable parent is allowed, cached under a null parent key.
                if (parentList == null)
                {
                    DeloContext.SetRightsCache("UserListsMutationLogic_SkipTestRights", parentList, true);
                    return;
                }

                // The current user's own child of a -99 list is allowed without caching.
                if (parentList.IsnLclassif == -99 && UserList.IsnLclassif == UserId)
                {
                    return;
                }

                // Stricter rights apply when the parent is a -99 list, when the list is added, or
                // when an update switches CanEdit or CanDelete from an original 0.
                if (parentList.IsnLclassif == -99 
                    || userListEntry.State == EntityState.Added
                    || (userListEntry.State == EntityState.Modified
                        && (userListEntry.AnyFieldsChanged(nameof(IUserLists.CanEdit)) && Convert.ToInt64(userListEntry.OriginalValues[nameof(IUserLists.CanEdit)]) == 0 
                        || userListEntry.AnyFieldsChanged(nameof(IUserLists.CanDelete)) && Convert.ToInt64(userListEntry.OriginalValues[nameof(IUserLists.CanDelete)]) == 0)))
                {
                    bool haveTechRightClassif;
                    // The admin checks and the unscoped Users tech-right lookup run once; the
                    // result is cached under the same key that was read at the top of this method.
                    if (!DeloContext.TryGetRightsCache("UserListsMutationLogic_SkipTestRightsAsAdmin", "UserListsMutationLogic_SkipTestRightsAsAdmin", out haveTechRightClassif))
                    {
                        if (!isAdmin)
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
                        }

                        if (!User.HasTechRight(TechRightDelo.Users))
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.Users);
                        }

                        haveTechRightClassif = await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, null, cancellationToken);
                        DeloContext.SetRightsCache("UserListsMutationLogic_SkipTestRightsAsAdmin", "UserListsMutationLogic_SkipTestRightsAsAdmin", haveTechRightClassif);
                    }

                    // Without the unscoped right, a parent that is not -99 still allows the change
                    // if the user has the Users right for their TechDueDep.
                    if (!haveTechRightClassif && parentList.IsnLclassif != -99)
                    {
                        if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Users, User.UserCl.TechDueDep, cancellationToken))
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", TechRightNames.Users);
                        }
                    }
                }
            }


            // Only a list entity records a pass; item entries are checked again each time.
            if (entityEntry.Entity is IUserLists ul)
            {
                DeloContext.SetLogicState("UserListsMutationLogic_SkipTestRightsUserLists", UserList, LogicState.StraightPassed);
            }
        }
        
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.Entity is IUserLists userList)
            {
                if (entityEntry.State == EntityState.Added)
                {
                    // On add, an IsnLclassif of 0 is replaced with the current user's id.
                    if (UserList.IsnLclassif == 0)
                    {
                        UserList.IsnLclassif = UserId;
                    }
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserLists, string>(UserList.Name, nameof(IUserLists.Name));
                } 
                if (entityEntry.State == EntityState.Modified)
                {
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserLists, long?>(UserList.RefIsnList, nameof(IUserLists.RefIsnList));
                    // RefIsnList and IsnLclassif may not change once the list exists.
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(IUserLists.RefIsnList), false);
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserLists, long?>(UserList.Weight, nameof(IUserLists.Weight));
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(IUserLists.IsnLclassif), false);
                }
                if (entityEntry.State.IsAddOrUpdate())
                {
                    // A null AllFlag becomes 0 before the 0..1 range check.
                    if (UserList.AllFlag == null)
                    {
                        UserList.AllFlag = 0;
                    }
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IUserLists, long?>(UserList.AllFlag, nameof(IUserLists.AllFlag), 0, 1);
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IUserLists, long?>(UserList.CanEdit, nameof(IUserLists.CanEdit), 0, 1);
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IUserLists, long?>(UserList.CanDelete, nameof(IUserLists.CanDelete), 0, 1);
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserLists, long>(UserList.ClassifId, nameof(IUserLists.ClassifId), 0);
                    
                    if (entityEntry.State.IsAddOrUpdate())
                    {
                        // A child list cannot have IsnLclassif -99, and a newly added child may
                        // not come with items.
                        if (UserList.RefIsnList != UserList.IsnList || UserList.ParentUserList != null && UserList.ParentUserList != UserList)
                        {
                            if (UserList.IsnLclassif == -99)
                            {
                                throw new InvalidOperationException(SystemErrors.USER_LIST_COMMON_NOT_CHILD);
                            }
                            if (entityEntry.State == EntityState.Added && UserList.ListItems.Any())
                            {
                                throw new InvalidOperationException(SystemErrors.USER_LIST_CHILD_HAS_LIST_ITEMS);
                            }
                        }
                    }

                    // Only -99 lists with AllFlag 0 may set ListKind, and then only to Simple;
                    // every other list must leave ListKind null.
                    if (UserList.IsnLclassif == -99 && UserList.AllFlag == 0)
                    {
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IUserLists, UserListKind?>(UserList.ListKind, nameof(IUserLists.ListKind), UserListKind.Simple);
                    }
                    else if (UserList.ListKind != null)
                    {
                        throw new InvalidOperationException(SystemErrors.USER_LIST_INVALID_LIST_KIND);
                    }
                }
                if (entityEntry.State.IsUpdateOrDelete())
                {
                    bool deleteClassif = entityEntry.State == EntityState.Deleted;
                    // deleteChilds is set when an update changes ListKind to Simple; a null
                    // ListKind also counts as Simple through GetValueOrDefault.
                    bool deleteChilds = entityEntry.State == EntityState.Modified
                        && entityEntry.AnyFieldsChanged(nameof(IUserLists.ListKind)) 
                        && UserList.ListKind.GetValueOrDefault() == UserListKind.Simple;
                    bool skipSave = false;
                    // A RefIsnList of 0 is not treated as a child reference.
                    bool isChild = UserList.RefIsnList != 0 && UserList.RefIsnList != UserList.IsnList;
                    if (isChild)
                    {
                        // Cached per parent RefIsnList: when the parent is in the change set as
                        // Deleted, or Modified with ListKind Simple, each of its children is
                        // detached and skipped.
                        if (DeloContext.TryGetRightsCache("UserListsMutationLogic_SkipSaveChild", UserList.RefIsnList, out skipSave))
                        {
                            if (skipSave)
                            {
                                entityEntry.State = EntityState.Detached;
                                return;
                            }
                        }
                        else
                        {
                            // Computed from tracked entries only, once per parent, then cached for
                            // the parent's other children.
                            skipSave = DataContext.ChangeTracker.Get<IUserLists>().Any(p => p.IsnList == UserList.RefIsnList 
                                && (DataContext.Entry(p).State == EntityState.Deleted || DataContext.Entry(p).State == EntityState.Modified && p.ListKind == UserListKind.Simple));
                            DeloContext.SetRightsCache("UserListsMutationLogic_SkipSaveChild", UserList.RefIsnList, skipSave);

                            // When the child is updated and kept, its parent must still resolve.
                            if (!deleteClassif && !skipSave)
                            {
                                var list = await DataContextHelper.GetEntityFromReferenceAsync<IUserLists, IUserLists>(UserList, p => p.ParentUserList, cancellationToken);
                                if (list == null)
                                {
                                    throw BusinessErrorLoc<BusinessLogicException>("USER_LIST_PARENT_NOT_FOUND");
                                }
                            }
                        }
                        // A child never goes through DeleteClassifAsync; its deletion stays with
                        // its own tracked entry.
                        deleteClassif = false;
                    }

                    var dbModel = await DataContextHelper.GetDbModelAsync(cancellationToken)!;

                    // Deleting a root list calls DeleteClassifAsync on the list table with the
                    // list's IsnList and reads the returned status text.
                    if (deleteClassif)
                    {
                        string cols = "ISN,SD,MSG";

                        var (err, errMsg) = await DataContextHelper
                            .DeleteClassifAsync(dbModel!.GetTableDbNameByInterface(typeof(IUserLists)).ToUpper(), UserList.IsnList.ToString(), cols, cancellationToken);
                        // A status containing del_logic is reported as a logical-delete error; one
                        // without del_pfysic is a general delete error carrying errMsg.
                        if (err.ToLower().IndexOf("del_logic") != -1)
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LOGIC_DELETE_EXCEPTION");
                        }
                        else if (err.ToLower().IndexOf("del_pfysic") == -1)
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_DELETE_EXCEPTION", errMsg);
                        }
                        else
                        {
                            // The rows were removed by the procedure, so the list, its items and
                            // its child lists are detached from the change tracker.
                            DataContext.Entry(UserList).State = EntityState.Detached;
                            foreach (var item in UserList.ListItems)
                            {
                                DataContext.Entry(item).State = EntityState.Detached;
                            }
                            foreach (var child in UserList.ChildUserLists)
                            {
                                DataContext.Entry(child).State = EntityState.Detached;
                            }
                        }
                    }
                    else if (!skipSave && !isChild && (deleteClassif || deleteChilds))
                    {
                        var lists = await DataContextHelper.GetCollectionAsync(UserList, p => p.ChildUserLists, cancellationToken);
                        foreach (var ul in lists.Where(p => p.IsnList != UserList.IsnList))
                        {
                            string cols = "ISN,SD,MSG";
                            
                            var (err, errMsg) = await DataContextHelper
                                .DeleteClassifAsync(dbModel!.GetTableDbNameByInterface(typeof(IUserLists)).ToUpper(), ul.IsnList.ToString(), cols, cancellationToken);
                            if (err.ToLower().IndexOf("del_logic") != -1)
                            {
                                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LOGIC_DELETE_EXCEPTION");
                            }
                            else if (err.ToLower().IndexOf("del_pfysic") == -1)
                            {
                                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_DELETE_EXCEPTION", errMsg);
                            }
                            else
                            {
                                DataContext.Entry(ul).State = EntityState.Detached;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when a list entry was recorded as base in pre-logic.
        /// </summary>
        public async override Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            var entry = Entries.FirstOrDefault(p => p.IsBase);
            if (entry != null)
            {
                if (UserList.IsnLclassif == -99)
                {
                    // Triggered when a -99 list is added, or updated with AllFlag changed to 1.
                    if (entry.State == EntityState.Added || (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(IUserLists.AllFlag)) && UserList.AllFlag == 1))
                    {
                        // Picks every user with IsnLclassif above 0 and ClassifName other than a
                        // single space who has no list referencing this one yet; the NOT EXISTS
                        // filter keeps reruns from creating duplicates.
                        var usersCl = await DataContext.UserCls.AsNoTracking().Where(u =>
                            u.IsnLclassif > 0
                            && u.ClassifName != " "
            && !DataContext.UserLists.Any(ul => ul.IsnLclassif == u.IsnLclassif && ul.RefIsnList == UserList.IsnList)).ToListAsync(cancellationToken);
                        if (usersCl.Any())
                        {
                            foreach (var user in usersCl)
                            {
                                // Each new child copies Name and ClassifId and is marked AllFlag 1
                                // for that user.
                                var userList = DataContext.CreateUserLists();
                                userList.RefIsnList = UserList.IsnList;
                                userList.Name = UserList.Name;
                                userList.ClassifId = UserList.ClassifId;
                                userList.AllFlag = 1;
                                // The filter above only selects users with IsnLclassif above 0,
                                // which a null value does not satisfy, so Value is read directly.
                                userList.IsnLclassif = user.IsnLclassif!.Value;
                                DataContext.SetAddedState(userList);
                            }
                            // All new child lists are saved in one call.
                            await SaveChangesAsync(cancellationToken: cancellationToken);
                        }
                    }
                }
            }
        }

        #endregion Methods
    }
}

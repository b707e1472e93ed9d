/*
 * Validates and cascades changes to department records for a mutation pipeline built on Entity
 * Framework change tracking. The static CheckAsync works on one tracked entry before it is saved:
 * it fills defaults, derives DepartmentDue and ClassifName, enforces allowed field combinations,
 * checks uniqueness, and pushes date ranges onto departments tracked in the same batch.
 * ApplyLogicReverseAsync takes the IsBase entry from Entries, which ApplyPreLogicAsync fills, and
 * works directly against the database: on a CardFlag change it detaches cabinets, rewrites default
 * values, deletes user links and re-points descendants; it then checks contact, PostH and date
 * nesting against stored rows. CheckRightsAsync gates edits by department rights on the parent Due
 * and by cabinet rights when IsnCabinet is set or changed. Descendants are found by matching Due
 * as a string prefix.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Briraria.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Mutation logic for IDepartment entities. The hierarchy is encoded in Due, so every
    /// department whose Due starts with another's Due is treated as its descendant.
    /// </summary>
    public class DepartmentMutationLogic : BaseMutationLogic
    {
        public DepartmentMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <summary>
        /// Static so it can be run against any tracked entry. It changes the entity in place as
        /// well as throwing on invalid input, so the values it sets become part of what is saved.
        /// </summary>
        public static async Task CheckAsync(
            EntityEntry entityEntry,
            MutationContext context,
            IDataContext db,
            DataContextHelperService dataContextHelper,
            CancellationToken cancellationToken = default)
        {
            // The cast throws if the entry's entity does not implement IDepartment.
            var department = (IDepartment)entityEntry.Entity;
            // Parent comes from the ParentNode reference and is null for a department without one.
            // Many later rules are skipped or relaxed when it is null.
            var parent = await dataContextHelper.GetEntityFromReferenceAsync(department, (p) => p.ParentNode, cancellationToken);

            // Runs before the state check, so it applies to deleted entries as well.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(department.IsnContact), true);

            if (entityEntry.State.IsAddOrUpdate())
            {
                // A department with a contact, given by id or by object, takes a separate branch.
                // It must have no parent, gets placeholder names, and its DepartmentDue is forced
                // to "0.".
                if (department.IsnContact != null || department.Contact != null)
                {
                    if (parent != null)
                        throw new InvalidOperationException(SystemErrors.DEPARTMENT_CONTACT_HAS_PARENT);

                    // The placeholder is a localized text looked up under "COMPUTE_BY_TRIGGER". It
                    // only fills blank values and never overwrites a supplied name.
                    if (string.IsNullOrWhiteSpace(department.ClassifName))
                        department.ClassifName = ErrorHelper.CommonBusinessErrorLocMessage("COMPUTE_BY_TRIGGER");

                    if (string.IsNullOrWhiteSpace(department.Surname))
                        department.Surname = ErrorHelper.CommonBusinessErrorLocMessage("COMPUTE_BY_TRIGGER");

                    // The default applies only to new rows. A modified contact department with a
                    // null DepartmentDue fails the next check, because null is not equal to "0.".
                    if (entityEntry.State == EntityState.Added && department.DepartmentDue == null)
                        department.DepartmentDue = "0.";

                    if (department.DepartmentDue != "0.")
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CONTACT_INVALID_DUE");
                }
                else
                {
                    // New ordinary departments get 0 for CardFlag and PostH when these are
                    // missing. This lets the required-value checks below pass for inserts, while
                    // updates that clear these fields still fail.
                    if (entityEntry.State == EntityState.Added)
                    {
                        if (department.CardFlag == null)
                            department.CardFlag = 0;

                        if (department.PostH == null)
                            department.PostH = 0;
                    }

                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDepartment, long?>(department.CardFlag, nameof(department.CardFlag));

                    // PostH is required for every department except the one whose Due is exactly
                    // "0.".
                    if (department.Due != "0.")
                        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDepartment, long?>(department.PostH, nameof(department.PostH));

                    // There are no braces, so the nested if/else-if below is the whole body.
                    // DepartmentDue is derived for a new row that has none, or for an update that
                    // changed CardFlag without also setting DepartmentDue. A card department
                    // (CardFlag 1) points at its own Due. Any other department copies its parent's
                    // DepartmentDue, and keeps its value when it has no parent.
                    if (entityEntry.State == EntityState.Added && department.DepartmentDue == null ||
                        entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(department.CardFlag)) && !entityEntry.AnyFieldsChanged(nameof(department.DepartmentDue)))

                        if (department.CardFlag == 1)
                            department.DepartmentDue = department.Due;
                        else if (parent != null)
                            department.DepartmentDue = parent.DepartmentDue;

                    // New children without dates inherit the parent's StartDate and EndDate. This
                    // keeps the parent-range check in ApplyLogicReverseAsync from failing on
                    // omitted dates.
                    if (entityEntry.State == EntityState.Added && parent != null)
                    {
                        if (department.StartDate == null)
                            department.StartDate = parent.StartDate;

                        if (department.EndDate == null)
                            department.EndDate = parent.EndDate;
                    }

                    // A row cannot be both IsNode 1 and CardFlag 1. The trailing 1 is the value
                    // passed into the error message.
                    if (department.IsNode == 1 && department.CardFlag == 1)
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_INVALID_COMPLEX_TYPE", Resources.Department_CardFlag_name, Resources.Department_name, Resources.Department_IsNode_name, Resources.Department_name, 1);

                    // These two checks keep the invariant that the derivation above produces. A
                    // card department's DepartmentDue equals its own Due, and any other department
                    // with a parent shares the parent's DepartmentDue.
                    if (department.CardFlag == 1 && department.DepartmentDue != department.Due)
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CARD_DUE_NOTMATCH_DUE");

                    if (department.CardFlag != 1 && (parent != null && department.DepartmentDue != parent.DepartmentDue))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CARD_DUE_NOTMATCH_PARENTDUE");

                    if (department.CardFlag == 1)
                    {
                        // CardName is required only on insert, or when CardName or CardFlag
                        // changed. Older card rows with an empty name can still be edited in other
                        // fields.
                        if (entityEntry.State == EntityState.Added || entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(department.CardName), nameof(department.CardFlag)))
                            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDepartment, string>(department.CardName, nameof(department.CardName));
                    }

                    // Surname and Duty go through the same helper with IsNode and the value 1 as
                    // the kind arguments. DueLinkOrganiz, further down, uses IsNode with 0 and
                    // CardFlag with 1.
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDepartment, string, long?>(department.Surname, nameof(department.Surname), true, true, department.IsNode, 1);

                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDepartment, string, long?>(department.Duty, nameof(department.Duty), true, true, department.IsNode, 1);

                    if (department.IsNode == 1)
                    {
                        // For IsNode 1 the classifier name is always recomputed and cut to at most
                        // 254 characters. For example, Surname "Ivanov" and Duty "Head" give
                        // "Ivanov - Head". A null part is concatenated as empty text, so a null
                        // Surname gives " - Head".
                        var classifName = department.Surname + " - " + department.Duty;
                        var fixedClassifName = classifName.Substring(0, Math.Min(254, classifName.Length));
                        if (department.ClassifName != fixedClassifName)
                            department.ClassifName = fixedClassifName;
                    }

                    // PostH 1 is rejected on a row with IsNode 0.
                    if (department.IsNode == 0 && department.PostH == 1)
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_INVALID_COMPLEX_TYPE", Resources.Department_PostH_name, Resources.Department_name, Resources.Department_IsNode_name, Resources.Department_name, 0);

                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateDateHasNoTime<IDepartment>(department.StartDate, nameof(department.StartDate));

                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateDateHasNoTime<IDepartment>(department.EndDate, nameof(department.EndDate));

                    // The order of the dates is checked only for rows that are not deleted. Equal
                    // start and end dates are allowed, and an open end on either side skips the
                    // check.
                    if (department.Deleted == 0 && department.StartDate != null && department.EndDate != null && department.StartDate > department.EndDate)
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_INVALID_DATE");

                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDepartment, string, long?>(department.DueLinkOrganiz, nameof(department.DueLinkOrganiz), false, true, department.IsNode, 0);

                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequiredAndExistsByKind<IDepartment, string, long?>(department.DueLinkOrganiz, nameof(department.DueLinkOrganiz), false, true, department.CardFlag, 1);

                    // OrderNum is meaningful only together with a cabinet, so it is cleared when
                    // IsnCabinet is null.
                    if (department.IsnCabinet == null && department.OrderNum != null)
                        department.OrderNum = null;

                    // The chosen cabinet must exist, the department that owns it (cabinet.Due)
                    // must exist, and both departments must share the same DepartmentDue. A
                    // department can only use a cabinet within its own card.
                    if (department.IsnCabinet != null)
                    {
                        var cabinet = await dataContextHelper.GetEntityByPrimaryKeyAsync<ICabinet>(department.IsnCabinet, cancellationToken);

                        if (cabinet == null)
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CABINET_NOT_FOUND");

                        var dep = await dataContextHelper.GetEntityByPrimaryKeyAsync<IDepartment>(cabinet.Due, cancellationToken);

                        if (dep == null)
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CABINET_DEP_NOT_FOUND");

                        if (department.DepartmentDue != dep.DepartmentDue)
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CABINET_NOT_IN_ONE_CARD");
                    }
                }
            }

            // A change to CardFlag or DepartmentDue must be the only department change in the
            // batch. The update fails if the change tracker holds any department with a different
            // Due.
            if (entityEntry.State == EntityState.Modified
                && entityEntry.AnyFieldsChanged(nameof(IDepartment.CardFlag), nameof(IDepartment.DepartmentDue))
                && db.ChangeTracker.Get<IDepartment>().Any(p => p.Due != department.Due))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CARD_DUE_CHANGE_NOTSINGLECHANGE");
            }

            // A card's name is checked for duplicates among rows with CardFlag 1. This runs only
            // when the name or the flag could have changed.
            if (department.CardFlag == 1 &&
                (entityEntry.State == EntityState.Added ||
                 entityEntry.State == EntityState.Modified &&
                 entityEntry.AnyFieldsChanged(nameof(department.CardName), nameof(department.CardFlag))))
            {
                if (await dataContextHelper.EntityHasDoubleValueAsync<IDepartment>(entityEntry, nameof(department.CardFlag),
                    1L, cancellationToken, nameof(department.CardName)))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CARD_NAME_EXISTS");
                }
            }

            // The Code uniqueness check runs only when Code is non-blank and IsnHighNode is set.
            // It then uses the pair of fields, so the same code can appear under different
            // IsnHighNode values.
            if (entityEntry.State.IsAddOrUpdate() &&
                !(string.IsNullOrWhiteSpace(department.Code) || department.IsnHighNode == null)
            )
            {
                if (await dataContextHelper.EntityHasDoubleValueAsync<IDepartment>(entityEntry, cancellationToken, nameof(department.Code), nameof(department.IsnHighNode)))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CODE_NOT_UNIQ");
            }

            // IsNullOrEmpty is used here rather than IsNullOrWhiteSpace, so a whitespace-only
            // DueLinkOrganiz is still checked for duplicates.
            if (entityEntry.State.IsAddOrUpdate() && !string.IsNullOrEmpty(department.DueLinkOrganiz))
            {
                if (await dataContextHelper.EntityHasDoubleValueAsync<IDepartment>(entityEntry, cancellationToken, nameof(department.DueLinkOrganiz)))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CHANGE_DUE_LINK_ORGANIZ_NOT_UNIQ");
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                // With CustomArgumentDepartmentCascadeDates in the context, the cascade runs even
                // when no date changed, and it copies the dates exactly instead of narrowing them.
                var custom = context.ContainsKey<CustomArgumentDepartmentCascadeDates>();

                if (custom || entityEntry.AnyFieldsChanged(nameof(IDepartment.StartDate), nameof(IDepartment.EndDate)))
                {
                    // This covers only children tracked in the same batch that are added or
                    // updated and not deleted, linked by IsnHighNode or by the ParentNode
                    // reference. Stored descendants are handled later in ApplyLogicReverseAsync.
                    // ToList takes a snapshot before the loop changes entities.
                    foreach (var item in db.ChangeTracker.Get<IDepartment>(p => p.State.IsAddOrUpdate()).Where(p => p != department && p.Deleted == 0 && (p.IsnHighNode == department.IsnNode || p.ParentNode == department)).ToList())
                    {
                        // The forced copy can set a child's dates to null when the parent's dates
                        // are null.
                        if (custom)
                        {
                            item.StartDate = department.StartDate;
                            item.EndDate = department.EndDate;
                        }
                        else
                        {
                            // Without the argument, a child's range is only narrowed into the
                            // parent's. If the parent starts on day 10, a child starting on day 5,
                            // or with no start, moves to day 10. A child ending on day 40 under a
                            // parent ending on day 30 moves to day 30. A null parent date leaves
                            // the child unchanged.
                            if (department.StartDate != null && (item.StartDate == null || (item.StartDate != null && item.StartDate < department.StartDate)))
                                item.StartDate = department.StartDate;

                            if (department.EndDate != null && (item.EndDate == null || (item.EndDate != null && item.EndDate > department.EndDate)))
                                item.EndDate = department.EndDate;
                        }
                    }
                }
            }

            // The move runs only when IsnCabinet changed, the CustomArgumentDepartmentCabinet
            // argument has moveCabinet set, and the new cabinet is not null. A missing argument
            // counts as false.
            if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(IDepartment.IsnCabinet)))
            {
                var argumentCd = context.GetValue<CustomArgumentDepartmentCabinet>();

                var moveCabinet = argumentCd?.moveCabinet ?? false;

                if (moveCabinet)
                {
                    if (department.IsnCabinet != null)
                        await dataContextHelper.DepMoveToCabinetAsync(department.Due, department.IsnCabinet.Value, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Runs database-side checks and side effects for the base entry. It saves changes and runs
        /// ExecuteDeleteAsync immediately, so earlier steps in this method are already stored when
        /// a later check throws.
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // First throws if Entries has no IsBase entry. ApplyPreLogicAsync adds the entry that
            // is read here.
            var entry = Entries.First(p => p.IsBase);
            var department = (IDepartment)entry.Entity;

            var parent = await DataContextHelper.GetEntityFromReferenceAsync(department, p => p.ParentNode, cancellationToken);

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(IDepartment.CardFlag)))
            {
                if (department.CardFlag == 1)
                {
                    // The department becomes a card. Departments outside its subtree that use a
                    // cabinet owned inside the subtree lose that cabinet.
                    var departments = await DataContext.Departments.Join(DataContext.Cabinets.Where(c => EF.Functions.Like(c.Due, department.Due + "%")), d => d.IsnCabinet, c => c.IsnCabinet, (d, _) => d)
                        .Where(d => !EF.Functions.Like(d.Due, department.Due + "%")).ToListAsync(cancellationToken);

                    foreach (var d in departments)
                        d.IsnCabinet = null;

                    // Subtree members that still belong to the previous card (the original
                    // DepartmentDue) and use a cabinet owned outside the subtree also lose their
                    // cabinet.
                    var cardDepartments = await DataContext.Departments.Join(DataContext.Cabinets.Where(c => !EF.Functions.Like(c.Due, department.Due + "%")), d => d.IsnCabinet, c => c.IsnCabinet, (d, _) => d)
                        .Where(d => EF.Functions.Like(d.Due, department.Due + "%") && d.DepartmentDue == ((IDepartment)entry.Original).DepartmentDue).ToListAsync(cancellationToken);

                    foreach (var d in cardDepartments)
                        d.IsnCabinet = null;

                    // Saves only when some cabinet was cleared.
                    if (departments.Any() || cardDepartments.Any())
                        await DataContext.SaveChangesAsync(cancellationToken);

                    // Deletes UserCabinets rows for cabinets owned by subtree departments that
                    // belong to either the new card or the old one. The deleted-row count is not
                    // used.
                    var cabinets = await DataContext.UserCabinets.Join(
                        DataContext.Cabinets.Join(DataContext.Departments.Where(d =>
                                EF.Functions.Like(d.Due, department.Due + "%") &&
                                (d.DepartmentDue == department.Due || d.DepartmentDue == ((IDepartment)entry.Original).DepartmentDue)),
                            c => c.Due, d => d.Due, (c, _) => c),
                        u => u.IsnCabinet, c => c.IsnCabinet, (u, _) => u).ExecuteDeleteAsync(cancellationToken);
                }
                else
                {
                    // The department stops being a card. Default values with DefaultId
                    // "ISN_CARD_REG_W" or "CARD_ISN_W" that pointed at this department's IsnNode
                    // are re-pointed to the IsnNode of the department named by the new
                    // DepartmentDue.
                    var departmentDue = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDepartment>(department.DepartmentDue, cancellationToken);
                    var docDefault = await DataContext.DocDefaultValues.Where(p =>
                        (p.DefaultId == "ISN_CARD_REG_W" ||
                        p.DefaultId == "CARD_ISN_W") && p.Value == department.IsnNode.ToString()).ToListAsync(cancellationToken);

                    foreach (var item in docDefault)
                        item.Value = departmentDue.IsnNode.Value.ToString();

                    if (docDefault.Any())
                        await DataContext.SaveChangesAsync(cancellationToken);

                    var cabinets = await DataContext.UserCabinets.Where(u =>
                        DataContext.Cabinets.Where(c =>
                            c.IsnCabinet == u.IsnCabinet && c.Due == department.Due)
                            .Any()).ExecuteDeleteAsync(cancellationToken);
                    var cabinetsOr = await DataContext.UserCabinets.Where(u =>
                        DataContext.Cabinets.Join(DataContext.Departments.Where(d =>
                                d.DepartmentDue == department.Due),
                            c => c.Due, d => d.Due, (c, _) => c)
                            .Any(c => c.IsnCabinet == u.IsnCabinet)).ExecuteDeleteAsync(cancellationToken);
                    // The user card and card document-group links keyed by this Due are deleted as
                    // well.
                    var cards = await DataContext.UserCards.Where(p => p.Due == department.Due).ExecuteDeleteAsync(cancellationToken);
                    var cardGroups = await DataContext.UserCardDocgroups.Where(p => p.DueCard == department.Due).ExecuteDeleteAsync(cancellationToken);
                }

                // In both directions, stored descendants (this Due excluded) that carried the
                // original DepartmentDue take the new one. For example, if a department leaves a
                // card, its descendants move to the card it now belongs to.
                var departmentsCabinet = await DataContext.Departments.Where(p => p.Due != department.Due && EF.Functions.Like(p.Due, department.Due + "%") && p.DepartmentDue == ((IDepartment)entry.Original).DepartmentDue).ToListAsync(cancellationToken);

                if (departmentsCabinet.Any())
                {
                    foreach (var item in departmentsCabinet)
                    {
                        item.DepartmentDue = department.DepartmentDue;
                    }
                    await DataContext.SaveChangesAsync(cancellationToken);
                }
            }

            // Clearing IsnCabinet calls DeleteClassifAsync for "DEPARTMENT_LIST". With
            // clearCabinet set in the context argument, the "%DUE%clear%" pattern is passed
            // instead of "%DUE%".
            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(IDepartment.IsnCabinet)))
            {
                var clearCabinet = Context.GetValue<CustomArgumentDepartmentCabinet>()?.clearCabinet ?? false;

                if (department.IsnCabinet == null)
                {
                    var result = await DataContextHelper.DeleteClassifAsync("DEPARTMENT_LIST", department.Due, clearCabinet ? "%DUE%clear%" : "%DUE%", cancellationToken);

                    // The call counts as successful only if Item1 contains "del_pfysic" in any
                    // letter case. Otherwise Item2 is passed into the error.
                    if (result.Item1.ToLower().IndexOf("del_pfysic") == -1)
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_DELETE_DEPARTMENT_LIST_ERROR", result.Item2);
                }
            }

            // These checks run against stored data, so they see rows that the pre-save checks
            // cannot.
            if (entry.State.IsAddOrUpdate())
            {
                if (department.IsnContact != null || department.Contact != null)
                {
                    // The query compares IsnContact only, so a department identified by a Contact
                    // object alone is matched against other rows by its IsnContact value.
                    if (await DataContext.Departments.Where(p => p.IsnContact == department.IsnContact && p.Due != department.Due).AnyAsync(cancellationToken))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CONTACT_DOUBLE");
                }
                else
                {
                    // Only one department with PostH 1 may exist under the same parent node.
                    if (department.PostH == 1 && parent != null)
                    {
                        if (await DataContext.Departments.Where(p =>
                            p.IsnHighNode == parent.IsnNode && p.PostH == 1 && p.Due != department.Due).AnyAsync(cancellationToken))
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_HAS_POSTH_IN_DEP");
                    }

                    // DueLinkOrganiz cannot be changed while any SevRules row refers to this
                    // department through DueDep.
                    if (entry.State == EntityState.Modified &&
                        entry.AnyFieldsChanged(nameof(IDepartment.DueLinkOrganiz)))
                    {
                        if (await DataContext.SevRules.Where(p => p.DueDep == department.Due).AnyAsync(cancellationToken))
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_CHANGE_DUE_LINK_ORGANIZ_SEV");
                    }
                }

                if (parent != null)
                {
                    // A department that is not deleted must lie within its parent's range. When
                    // the parent has a start date, the child's start must be set and not earlier.
                    // When the parent has an end date, the child's end must be set and not later.
                    // For example, parent days 10 to 30 and child days 12 to null fails.
                    if (
                        department.Deleted == 0 &&
                        (parent.StartDate != null && (parent.StartDate > department.StartDate || department.StartDate == null) ||
                         parent.EndDate != null && (department.EndDate > parent.EndDate || department.EndDate == null))
                    )
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_INVALID_DATE_COMPARE_TO_PARENT");
                }

                // The database cascade narrows descendants at every depth, not only direct
                // children. Unlike the tracked cascade in CheckAsync, the custom argument here
                // only forces the cascade to run and never copies null dates.
                var custom = Context.ContainsKey<CustomArgumentDepartmentCascadeDates>();

                if (custom || entry.AnyFieldsChanged(nameof(IDepartment.StartDate), nameof(IDepartment.EndDate)))
                {
                    // The query fetches only descendants whose dates need narrowing, so the single
                    // save below runs only when something changed.
                    var departments = await DataContext.Departments
                            .Where(p => p.Due != department.Due
                                        && p.Deleted == 0
                                        && EF.Functions.Like(p.Due, department.Due + "%"))
                            .Where(p =>
                                department.StartDate != null && (p.StartDate == null || p.StartDate < department.StartDate) ||
                                department.EndDate != null && (p.EndDate == null || p.EndDate > department.EndDate)
                            )
                            .ToListAsync(cancellationToken);

                    if (departments.Any())
                    {

                        foreach (var item in departments)
                        {
                            if (department.StartDate != null && (item.StartDate == null || item.StartDate < department.StartDate))
                                item.StartDate = department.StartDate;

                            if (department.EndDate != null && (item.EndDate == null || item.EndDate > department.EndDate))
                                item.EndDate = department.EndDate;
                        }

                        await DataContext.SaveChangesAsync(cancellationToken);
                    }
                }

                // Runs after the cascade has saved, so it catches descendants whose range lies
                // wholly outside the new one. For example, if the department now starts on day 20,
                // a child ending on day 15 keeps that end date and the update fails.
                if (entry.State == EntityState.Modified &&
                    department.IsNode == 0 && department.Deleted == 0 &&
                    (department.StartDate != null || department.EndDate != null) &&
                    entry.AnyFieldsChanged(nameof(IDepartment.StartDate), nameof(IDepartment.EndDate)))
                {
                    if (await DataContext.Departments.Where(p =>
                                p.Due != department.Due && EF.Functions.Like(p.Due, department.Due + "%")
                                                        && p.Deleted == 0)
                            .Where(p =>
                                department.StartDate != null &&
                                (p.StartDate == null
                                 || p.StartDate < department.StartDate
                                 || p.EndDate < department.StartDate)
                                || department.EndDate != null &&
                                (p.EndDate == null
                                 || p.StartDate > department.EndDate
                                 || p.EndDate > department.EndDate))
                            .AnyAsync(cancellationToken))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("DEPARTMENT_INVALID_DATE_COMPARE_TO_CHILDREN");
                }
            }
        }

        /// <summary>
        /// Registers the current entry in Entries for ApplyLogicReverseAsync and does no
        /// asynchronous work.
        /// </summary>
        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues, true));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Contact departments return before any rights check. Every other department first passes
        /// the general classifier check for departments.
        /// </summary>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var department = (IDepartment)entityEntry.Entity;

            if (department.IsnContact != null || department.Contact != null)
                return;

            ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Departments);

            // A department without a parent Due is a root. Updating a root is allowed only when
            // CardName is the only changed field and the user has department rights for all.
            // Inserts, and edits below the root, need rights for the parent Due.
            var parentDue = IdentityHelper.GetParentDue(department.Due);

            if (entityEntry.State == EntityState.Modified && string.IsNullOrEmpty(parentDue))
            {
                if (entityEntry.AnyFieldsChangedExceptOf(nameof(IDepartment.CardName)) || !User.HasTechRightForAll(TechRightDelo.Departments))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", TechRightNames.Departments);
            }
            else
            {
                if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Departments, parentDue, cancellationToken))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", TechRightNames.Departments);
            }

            // Cabinet rights are checked when a new row has a cabinet or an update changes
            // IsnCabinet. The user needs the general cabinet right, plus rights for the owning
            // department of the old cabinet and of the new cabinet when each one exists. Clearing
            // the cabinet checks only the old one.
            if (entityEntry.State == EntityState.Added || entityEntry.State == EntityState.Modified)
            {
                ICabinet cabinetOld = null, cabinetNew = null;
                var isCheck = false;

                if (entityEntry.State == EntityState.Added)
                {
                    if (department.IsnCabinet != null)
                    {
                        isCheck = true;
                        cabinetNew = await DataContextHelper.GetEntityByPrimaryKeyAsync<ICabinet>(department.IsnCabinet, cancellationToken);
                    }
                }

                if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(department.IsnCabinet)))
                {
                    isCheck = true;
                    if (entityEntry.OriginalValues[nameof(department.IsnCabinet)] != null)
                        cabinetOld = await DataContextHelper.GetEntityByPrimaryKeyAsync<ICabinet>(entityEntry.OriginalValues[nameof(department.IsnCabinet)], cancellationToken);
                    cabinetNew = await DataContextHelper.GetEntityByPrimaryKeyAsync<ICabinet>(department.IsnCabinet, cancellationToken);
                }

                if (isCheck)
                {
                    if (!User.HasTechRight(TechRightDelo.Cabinets))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", Resources.Cabinet_name);

                    if (cabinetOld != null && !await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Cabinets, cabinetOld.Due, cancellationToken))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", Resources.Cabinet_name);

                    if (cabinetNew != null && !await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Cabinets, cabinetNew.Due, cancellationToken))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", Resources.Cabinet_name);
                }
            }
        }
    }
}

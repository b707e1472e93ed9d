/*
 * Enforces the rules for adding, changing or removing a numerator record. The record's BaseId must
 * name an existing department. The user must hold the department-classifier right for that
 * department's parent node. On add or update, the year number and current number must be filled.
 * ApplyPreLogicAsync stores the entity in a field that CheckRightsAsync and ApplyPostLogicAsync
 * read, so it has to run before them for the same entry.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
/// Мутации для нумераторов.
/// </summary>
/// <seealso cref="BaseMutationLogic" />
public class DosNumcreationMutationLogic : BaseMutationLogic
{
    /// <summary>
    /// Holds the entity cast in ApplyPreLogicAsync; the later overrides read it and would hit a
    /// null reference if pre-logic had not run.
    /// </summary>
    private IDosNumcreation _numcreation;

    /// <inheritdoc />
    public DosNumcreationMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context)
    {
    }

    /// <inheritdoc />
    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        _numcreation = (IDosNumcreation)entityEntry.Entity;

        // BaseId must be present before it is parsed as a department key below.
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosNumcreation, string>(_numcreation.BaseId, nameof(IDosNumcreation.BaseId));

        // A BaseId that is not a whole number, such as "12a", is passed as null instead of
        // throwing here; if no department comes back, the record is rejected just below.
        var department = await this.DataContextHelper.GetDepartmentAsync(long.TryParse(_numcreation.BaseId, out var isnNode) ? isnNode : null, cancellationToken);
        if (department == null)
        {
            throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_INVALID, Resources.DosNumcreation_BaseId_name, Resources.DosNumcreation_name));
        }
    }

    /// <inheritdoc />
    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        ClassifHelper.ClassifCheckRights(Context, TechRightDelo.Departments);

        // Repeats the pre-logic lookup; the result is dereferenced without a check because
        // pre-logic already threw when it was null.
        var department = await this.DataContextHelper.GetDepartmentAsync(long.TryParse(_numcreation.BaseId, out var isnNode) ? isnNode : null, cancellationToken);
        // The root Due "0." is used as is; any other Due is replaced by its parent's Due, so the
        // right is checked one level up the tree.
        var depDue = department.Dep.Due == "0." ? department.Dep.Due : IdentityHelper.GetParentDue(department.Dep.Due);
        var isAccess = await this.UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Departments, depDue, cancellationToken);
        if (!isAccess)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", TechRightNames.Departments);
        }
    }

    /// <inheritdoc />
    protected override Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Deletion skips these checks; only added or updated records need both numbers.
        if (entityEntry.State.IsAddOrUpdate())
        {
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosNumcreation, long?>(_numcreation.YearNumber, nameof(_numcreation.YearNumber));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosNumcreation, long?>(_numcreation.CurrentNumber, nameof(_numcreation.CurrentNumber));
        }

        return Task.CompletedTask;
    }
}

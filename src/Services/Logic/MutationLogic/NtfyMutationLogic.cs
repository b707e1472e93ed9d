/*
 * Applies defaults, validation and rights checks to notification entities before they are saved,
 * as overrides of BaseMutationLogic hooks. ApplyPreLogicAsync fills in defaults on inserts and
 * requires an operation code. It then loads the referenced operation, and the operation's kind
 * decides which duplicate rules and required fields apply. CheckRightsAsync sorts entities into
 * the two subscription interfaces, which need the manage-notifications right, and every other
 * type, which needs both the admin right and the notification-manage tech right.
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class NtfyMutationLogic : BaseMutationLogic
{
    public NtfyMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    /// <summary>
    /// Lists the five entity interfaces this logic covers. CheckRightsAsync treats the three
    /// outside the subscription pair as admin-only.
    /// </summary>
    public static readonly HashSet<Type> SupportedTypes = new()
    {
        typeof(INtfySubscription),
        typeof(INtfyIndSubscription),
        typeof(INtfyPeriodicity),
        typeof(INtfyOperation),
        typeof(INtfyMsgText)
    };

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (entityEntry.Entity is INtfyIndSubscription indSubscription && 
            entityEntry.State == EntityState.Added)
        {
            // On insert, an individual subscription with no user gets the current UserId, and a
            // user that was set explicitly is kept.
            indSubscription.IsnUser ??= UserId;
        }

        // Everything below applies only to INtfySubscription, so other types leave after the user
        // default above.
        if (entityEntry.Entity is not INtfySubscription ntfySubscription) return;
        if (entityEntry.State.IsAddOrUpdate())
        {
            // A new subscription with a null IsEnabled becomes enabled (1), while updates keep
            // whatever value they carry.
            if (entityEntry.State == EntityState.Added)
                ntfySubscription.IsEnabled ??= 1;

            // OperationCode is required first, because the operation loaded next decides which
            // further checks run.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<INtfySubscription, string>(
                ntfySubscription.OperationCode, nameof(INtfySubscription.OperationCode));
            var operation = await DataContextHelper.GetEntityFromReferenceAsync(ntfySubscription,
                p => p.NtfyOperation, cancellationToken);

            // IncomingConsideration subscriptions must be unique by OperationCode alone, so a
            // second row with the same code raises COLUMN_HAS_DOUBLE_VALUE.
            var hasDouble = operation.Kind == NtfyOperationKind.IncomingConsideration;
            if (hasDouble && await DataContextHelper.EntityHasDoubleValueAsync<INtfySubscription>(entityEntry, cancellationToken, nameof(INtfySubscription.OperationCode)))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_HAS_DOUBLE_VALUE",
                    ntfySubscription.OperationCode, Resources.NtfySubscription_OperationCode_name, Resources.NtfySubscription_name);

            // The flag is reused here. OutboxControl subscriptions must be unique by code,
            // periodicity, role and control state together, so two rows may share a code if any of
            // the other three differ.
            hasDouble = operation.Kind == NtfyOperationKind.OutboxControl;
            if (hasDouble && await DataContextHelper.EntityHasDoubleValueAsync<INtfySubscription>(entityEntry, cancellationToken,
                    nameof(INtfySubscription.OperationCode), nameof(INtfySubscription.IsnPeriodicity),
                    nameof(INtfySubscription.UserRole), nameof(INtfySubscription.ResolutionControlState)))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMNS_HAS_SAME_VALUES",
                    string.Join(", ", ntfySubscription.OperationCode,
                        ntfySubscription.IsnPeriodicity?.ToString() ?? "null",
                        string.IsNullOrEmpty(ntfySubscription.UserRole) ? "null/empty" : ntfySubscription.UserRole,
                        ntfySubscription.ResolutionControlState?.ToString() ?? "null"),
                    string.Join(", ", nameof(INtfySubscription.OperationCode), nameof(INtfySubscription.IsnPeriodicity),
                        nameof(INtfySubscription.UserRole), nameof(INtfySubscription.ResolutionControlState)),
                    Resources.NtfySubscription_name);

            // UserRole is required for every operation kind. It is checked only after the
            // duplicate tests, so a duplicate row with no role reports the duplicate error.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<INtfySubscription, string>(
                ntfySubscription.UserRole, nameof(INtfySubscription.UserRole));
            if (operation.Kind == NtfyOperationKind.OutboxControl)
            {
                // For OutboxControl operations other than the UMTS code, a new row with no
                // DaysAfterPlan gets 9999 before the required check below. Inserts therefore pass
                // that check, while updates carrying null still reach it.
                if (entityEntry.State == EntityState.Added && operation.Code != @"UMTS")
                    ntfySubscription.DaysAfterPlan ??= 9999;
                
                if (operation.Code != @"UMTS")
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<INtfySubscription, long?>(
                        ntfySubscription.DaysAfterPlan, nameof(INtfySubscription.DaysAfterPlan), 0);

                // Periodicity is required for every OutboxControl operation, UMTS included.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<INtfySubscription, long?>(
                    ntfySubscription.IsnPeriodicity, nameof(INtfySubscription.IsnPeriodicity));

                // A new subscription may not reference a periodicity with Deleted == 1. Updates to
                // existing subscriptions that keep such a reference are not rejected here.
                if (entityEntry.State == EntityState.Added)
                {
                    var periodicity = await DataContextHelper.GetEntityFromReferenceAsync(ntfySubscription,
                    p => p.NtfyPeriodicity, cancellationToken);
                    if (periodicity.Deleted == 1)
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_REF_LOGIC_DELETED",
                            Resources.NtfySubscription_NtfyPeriodicity_name);
                }
            }
        }
    }

    protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Both subscription interfaces need only the manage-notifications right, and the else
        // branch covers an entry of any other type.
        if (entityEntry.Entity is INtfySubscription or INtfyIndSubscription)
        {
            if (!User!.HasDeloRight(AbsoluteRightDelo.ManageNotifications))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                    AbsoluteRightNames.ManageNotifications);
        }
        else
        {
            // The admin check comes before the tech-right check, so a user lacking both sees the
            // admin error.
            if (!User!.HasDeloRight(AbsoluteRightDelo.Admin))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                    AbsoluteRightNames.Admin);
            
            if (!User!.HasTechRight(TechRightDelo.NotificationManage))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                    TechRightNames.NotificationManage);
        }
        return Task.CompletedTask;
    }

}

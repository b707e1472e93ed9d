/*
 * Enforces business rules and ownership checks on report claims and report results as they pass
 * through the storage mutation pipeline. CheckRightsAsync rejects changes to existing records
 * owned by another user. ApplyPostLogicAsync dispatches on entity type and tracked state: new
 * recurring claims are refused while another recurring claim for the same request is waiting,
 * modified claims must belong to a personal request and must not be in progress, and deleted
 * results hand their file path to the path cleaner. All lookups read through the DataContext
 * supplied by the base class.
 */
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
  public class ReportsMutationLogic : BaseMutationLogic
  {
    public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>()
    {
      typeof(IReportClaim),
      typeof(IReportResult)
    };

    private readonly IReportStorageService _storageService;
    /// <summary>
    /// Receives the file path of each deleted report result together with its claim id.
    /// </summary>
    private readonly SrchRequestPathCleanerService _srchRequestPathCleaner;

    public ReportsMutationLogic
    (
      IServiceProvider serviceProvider,
      IMiddlewareContext context
    )
      : base(serviceProvider, context)
    {
      _storageService = serviceProvider.GetRequiredService<IReportStorageService>();
      _srchRequestPathCleaner = serviceProvider.GetRequiredService<SrchRequestPathCleanerService>();
    }

    protected override async Task ApplyPostLogicAsync
    (
      EntityEntry entityEntry,
      CancellationToken cancellationToken = default
    )
    {
      if (entityEntry == null)
      {
        return;
      }

      var entity = entityEntry.Entity;

      switch (entity)
      {
        case IReportClaim reportClaim when entityEntry.State == EntityState.Added:
        {
          // Called for every added claim, one-off or recurring, before the schedule check.
          await _storageService.ValidateFileStorageAsync();

          // The && short-circuits, so a one-off claim never queries the database; for example, a
          // recurring claim for request 42 is refused if another recurring claim for 42 is still
          // Waiting.
          var isDelayedLunchExist = reportClaim.Frequency != ReportClaimFrequency.Once &&
                                    await IsDelayedLunchExist(reportClaim.IsnRequest);

          if (isDelayedLunchExist)
          {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("REPORT_DELAYED_LUNCH_SCHEDULED");
          }

          break;
        }
        case IReportClaim reportClaim when entityEntry.State == EntityState.Modified:
        {
          // Checked before the in-progress test, so a claim on a non-personal request reports
          // REPORT_NOT_PERSONAL even while it is running.
          if (await IsNotPersonalReport(reportClaim.IsnRequest))
          {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("REPORT_NOT_PERSONAL");
          }
          
          if (await IsReportClaimCurrentlyInProcess(reportClaim.IsnReportClaim))
          {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("REPORT_PARAMETER_UPDATE_NOT_AVAILABLE");
          }
          
          break;
        }
        // Claims in any other state, such as deleted or unchanged, pass without checks.
        case IReportClaim:
        {
          break;
        }
        case IReportResult reportResult when entityEntry.State == EntityState.Deleted:
        {
          // Requires IsnReportClaim to be set, since Value throws InvalidOperationException when
          // it is null.
          _srchRequestPathCleaner.AddPathForDeletion(reportResult.IsnReportClaim.Value, reportResult.FilePath);
          
          break;
        }
      }
    }

    /// <summary>
    /// Returns true when no SrchRequests row with this id has Personal == 1, which includes the
    /// case where the request does not exist.
    /// </summary>
    private async Task<bool> IsNotPersonalReport(long reportId)
    {
      return !await DataContext
        .SrchRequests
        .AsNoTracking()
        .AnyAsync(x => x.Personal == 1 && x.IsnRequest == reportId);
    }

    /// <summary>
    /// Unlike the other two lookups, this query is tracked.
    /// </summary>
    private async Task<bool> IsReportClaimCurrentlyInProcess(long? reportId)
    {
      return await DataContext
        .ReportClaims
        .AnyAsync
        (
          x =>
            x.IsnReportClaim == reportId &&
            x.ReportStatus == ReportClaimWorkStatus.InProgress
        );
    }

    /// <summary>
    /// Matches only recurring claims in Waiting status for the same request.
    /// </summary>
    private async Task<bool> IsDelayedLunchExist(long reportId)
    {
      return await DataContext
        .ReportClaims
        .AsNoTracking()
        .AnyAsync
        (
          x => 
            x.IsnRequest == reportId && 
            x.Frequency != ReportClaimFrequency.Once && 
            x.ReportStatus == ReportClaimWorkStatus.Waiting
        );
    }

    protected override async Task CheckRightsAsync
    (
      EntityEntry entityEntry,
      CancellationToken cancellationToken = default
    )
    {
      if (entityEntry == null)
      {
        return;
      }

      // Newly added records skip the ownership test, so any user may create claims and results.
      if (entityEntry.State == EntityState.Added)
      {
        return;
      }

      switch (entityEntry.Entity)
      {
        // Stacked case labels: a result or a claim whose owner differs from the current UserId
        // throws, while matching owners leave the switch without effect.
        case IReportResult resultEntity when resultEntity.IsnUser != UserId:
        case IReportClaim claimEntity when claimEntity.IsnUser != UserId:
          throw ErrorHelper.CommonBusinessError<BusinessLogicException>("REPORT_NOT_ENOUGH_RIGHTS");
      }
    }
  }
}

/*
 * Works on the rubric additional-attribute values of a document card for the fields listed below.
 * It checks whether a document group's rubric descriptors define the required fields. It builds or
 * updates an ISstuDecisionHistory record from one rubric value. It also corrects the link and
 * need-report fields of an edited rubric value by comparing it with its original state. Rubric
 * names for _docRc.DueDocgroup and the required-field check are computed once per instance and
 * then reused.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services
{
  public class SstuHelperService
  {
    /// <summary>
    /// Upper-case names are compared with descriptor ApiName values in SstuNeededArNames, so these
    /// are the only names those checks use.
    /// </summary>
    public const string SSTU_STATUS = "BRIRARIA_SSTU_STATUS";
    public const string SSTU_NEED_REPORT = "BRIRARIA_SSTU_NEED_REPORT";
    public const string SSTU_ITEM = "BRIRARIA_SSTU_ITEM";
    public const string SSTU_ORGANIZ = "BRIRARIA_SSTU_ORGANIZ";
    public const string SSTU_ACTIONS = "BRIRARIA_SSTU_ACTIONS";
    public const string SSTU_NO_REPLY = "BRIRARIA_SSTU_NO_REPLY";
    public const string SSTU_SEND_REPORT = "BRIRARIA_SSTU_SEND_REPORT";
    public const string SSTU_BATCH = "BRIRARIA_SSTU_BATCH";
    public const string SSTU_LINK = "BRIRARIA_SSTU_LINK";
    public const string SSTU_GUID = "BRIRARIA_GUID_SSTU";

    /// <summary>
    /// Camel-case names are the keys used to read and write rubric values through the indexer and
    /// GetValueOrDefault, and as a filter key in GetSstuShotAsync.
    /// </summary>
    public const string SstuStatus = "BrirariaSstuStatus";
    public const string SstuNeedReport = "BrirariaSstuNeedReport";
    public const string SstuItem = "BrirariaSstuItem";
    public const string SstuOrganiz = "BrirariaSstuOrganiz";
    public const string SstuActions = "BrirariaSstuActions";
    public const string SstuNoReply = "BrirariaSstuNoReply";
    public const string SstuSendReport = "BrirariaSstuSendReport";
    public const string SstuBatch = "BrirariaSstuBatch";
    public const string SstuLink = "BrirariaSstuLink";
    public const string SstuGuid = "BrirariaGuidSstu";

    private readonly DataContextHelperService _dataContextHelper;
    private readonly IDocRc _docRc;

    /// <summary>
    /// Filled on the first GetRubricArNamesAsync call and never reset, so it keeps reflecting the
    /// document group seen at that call.
    /// </summary>
    private List<string> _rubricArNames;
    private bool? _adjNeedReportCheck;

    public SstuHelperService(DataContextHelperService dataContextHelper, IDocRc docRc)
    {
      _dataContextHelper = dataContextHelper;
      _docRc = docRc;
    }

    /// <summary>
    /// Lists nine of the camel-case names; SstuGuid is not included.
    /// </summary>
    private static readonly Lazy<string[]> _sstuArNames = new Lazy<string[]>(() =>
      new[]
      {
        SstuStatus,
        SstuActions,
        SstuNoReply,
        SstuItem,
        SstuOrganiz,
        SstuNeedReport,
        SstuSendReport,
        SstuBatch,
        SstuLink,
      }
    );
    /// <summary>
    /// Имена полей, имеющих отношение к СШТУ
    /// </summary>
    public static string[] SstuArNames => _sstuArNames.Value;

    /// <summary>
    /// On the first call this loads all descriptors and resolves the group of _docRc.DueDocgroup.
    /// It keeps the ApiName of each descriptor owned by rubric values of that group. Later calls
    /// return the cached list.
    /// </summary>
    public async Task<List<string>> GetRubricArNamesAsync(CancellationToken cancellationToken = default)
    {
      if (_rubricArNames != null)
        return _rubricArNames;

      var arDescripts = await _dataContextHelper.ArDescriptCachingService.GetOrAddAsync(cancellationToken);
      var docGroup = await _dataContextHelper.DocgroupCachingService.GetDocgroupAsync(_docRc.DueDocgroup, cancellationToken);
      _rubricArNames = arDescripts.GetARDescriptByOwner<IArRubricValue>(docGroup).Select(p => p.ApiName).ToList();
      return _rubricArNames;
    }

    /// <summary>
    /// True only when SSTU_STATUS, SSTU_ITEM and SSTU_NEED_REPORT are all among the rubric names.
    /// For example, a group defining only the status and item fields gives false. The result is
    /// cached like the name list.
    /// </summary>
    public async Task<bool> AdjNeedReportAsync(CancellationToken cancellationToken = default)
    {
      if (_adjNeedReportCheck.HasValue)
        return _adjNeedReportCheck.Value;

      var rubricArNames = await GetRubricArNamesAsync(cancellationToken);
      _adjNeedReportCheck = SstuNeededArNames.All(p => rubricArNames.Contains(p));
      return _adjNeedReportCheck.Value;
    }

    private static readonly Lazy<string[]> _sstuNeededArNames = new Lazy<string[]>(() =>
      new[]
      {
        SSTU_STATUS,
        SSTU_ITEM,
        SSTU_NEED_REPORT,
      }
    );
    /// <summary>
    /// Обязательные поля, необходимые для формирования истории.
    /// </summary>
    public static string[] SstuNeededArNames => _sstuNeededArNames.Value;

    /// <summary>
    /// Same test as AdjNeedReportAsync but for any group and without caching; a group with no
    /// rubric descriptors gives false straight away.
    /// </summary>
    public async Task<bool> IsSstuNeededArAsync(string dueDocgroup, CancellationToken cancellationToken = default)
    {
      var arDescripts = await _dataContextHelper.ArDescriptCachingService.GetOrAddAsync(cancellationToken);
      var docGroup = await _dataContextHelper.DocgroupCachingService.GetDocgroupAsync(dueDocgroup, cancellationToken);
      var arDescriptList = arDescripts.GetARDescriptByOwner<IArRubricValue>(docGroup);
      if (!arDescriptList.Any())
        return false;

      var arRubNames = arDescriptList.Select(p => p.ApiName).ToList();
      return SstuNeededArNames.All(a => arRubNames.Contains(a));
    }

    /// <summary>
    /// Получение объекта истории СШТУ.
    /// </summary>
    public async Task<ISstuDecisionHistory> GetSstuShotAsync(IArRubricValue ar, CancellationToken cancellationToken = default)
    {
      if (ar == null)
        return null;

      // The referenced rubric supplies the document and rubric keys, which together with the
      // organization value identify one history record.
      var rc = await _dataContextHelper.GetEntityFromReferenceAsync(ar, p => p.RefRubric, cancellationToken, CacheUse.Normal);
      var sstuDecisionOrganiz = _dataContextHelper.GetValueOrDefault<string>(ar, SstuOrganiz);
      var sstuDecision = await _dataContextHelper.GetFirstEntityAsync<ISstuDecisionHistory>(
          cancellationToken,
          (nameof(ISstuDecisionHistory.IsnDoc), rc.IsnRefDoc),
          (nameof(ISstuDecisionHistory.IsnRefRubric), rc.IsnRefRubric),
          (SstuOrganiz, sstuDecisionOrganiz));

      // A new record gets its key fields and is marked Added; an existing one is attached for
      // tracking. Either way, the field copy below overwrites its values.
      if (sstuDecision == null)
      {
        sstuDecision = _dataContextHelper.DataContext.CreateSstuDecisionHistory();
        sstuDecision.IsnDoc = rc.IsnRefDoc;
        sstuDecision.IsnRefRubric = rc.IsnRefRubric;
        sstuDecision.BrirariaSstuOrganiz = sstuDecisionOrganiz;
        _dataContextHelper.DataContext.SetAddedState(sstuDecision);
      }
      else
      {
        _dataContextHelper.DataContext.EnsureTracked(sstuDecision);
      }

      // The status is read with a direct cast, so a non-string value throws InvalidCastException
      // instead of defaulting like the other fields.
      sstuDecision.BrirariaSstuStatus = (string)ar[SstuStatus];
      sstuDecision.BrirariaSstuItem = _dataContextHelper.GetValueOrDefault<long?>(ar, SstuItem);
      sstuDecision.BrirariaSstuNeedReport = _dataContextHelper.GetValueOrDefault<long?>(ar, SstuNeedReport);
      sstuDecision.BrirariaSstuActions = _dataContextHelper.GetValueOrDefault<long?>(ar, SstuActions);
      sstuDecision.BrirariaSstuBatch = _dataContextHelper.GetValueOrDefault<string>(ar, SstuBatch);
      sstuDecision.BrirariaSstuLink = _dataContextHelper.GetValueOrDefault<string>(ar, SstuLink);
      sstuDecision.BrirariaSstuNoReply = _dataContextHelper.GetValueOrDefault<DateTime?>(ar, SstuNoReply);
      sstuDecision.BrirariaSstuSendReport = _dataContextHelper.GetValueOrDefault<string>(ar, SstuSendReport);
      // Transfer and DepartmentId are kept only while the status equals SstuMessages.SSTU_STATUS_1
      // and are cleared for any other status.
      if (sstuDecision.BrirariaSstuStatus != SstuMessages.SSTU_STATUS_1)
      {
        sstuDecision.Transfer = null;
        sstuDecision.DepartmentId = null;
      }
      // The update time comes from the database clock in UTC, not the local machine clock.
      sstuDecision.UpdDate = (await _dataContextHelper.DbDateTime.UtcNowAsync(cancellationToken));
      sstuDecision.UpdWho = _dataContextHelper.User.UserId;

      // Nothing is saved here; the record is only added to or tracked by the data context.
      return sstuDecision;
    }

    /// <summary>
    /// Clears the link when the organization changed and the link was left as it was. Null and
    /// empty organization count as equal. Example: original organization "A" with link "L", edited
    /// to "B" with link still "L", sets the link to null. If the link was also changed to "M", it
    /// is kept.
    /// </summary>
    public void AdjustSstuLink(IArRubricValue ar)
    {
      var original = _dataContextHelper.GetOriginalEntity(ar);
      var arOrganiz = _dataContextHelper.GetValueOrDefault<string>(ar, SstuOrganiz);
      var originalOrganiz = _dataContextHelper.GetValueOrDefault<string>(original, SstuOrganiz);
      arOrganiz = arOrganiz ?? string.Empty;
      if (arOrganiz == (originalOrganiz ?? string.Empty))
        return;

      var arLink = _dataContextHelper.GetValueOrDefault<string>(ar, SstuLink);
      if (string.IsNullOrEmpty(arLink))
        return;

      var originalLink = _dataContextHelper.GetValueOrDefault<string>(original, SstuLink);
      if (arLink != originalLink)
        return;

      ar[SstuLink] = null;
    }

    public void AdjustSstuNeedReport(IArRubricValue ar)
    {
      // Only rubric values whose item field is numerically 1 are considered.
      if (ar[SstuItem] == null || Convert.ToInt64(ar[SstuItem]) != 1)
        return;

      var original = _dataContextHelper.GetOriginalEntity(ar);
      // Convert.ToInt64 treats a null original as 0. An explicit switch of need-report from 1 to 0
      // is left as the user set it.
      if (Convert.ToInt64(original[SstuNeedReport]) == 1 && (long?)ar[SstuNeedReport] == 0)
        return;
      if ((long?)ar[SstuNeedReport] == 1)
        return;

      var arOrganiz = _dataContextHelper.GetValueOrDefault<string>(ar, SstuOrganiz);
      var originalOrganiz = _dataContextHelper.GetValueOrDefault<string>(original, SstuOrganiz);
      // If neither the status nor the organization changed (null treated as empty), need-report is
      // left alone.
      if (((string)ar[SstuStatus] ?? string.Empty) == ((string)original[SstuStatus] ?? string.Empty)
          && (arOrganiz ?? string.Empty) == (originalOrganiz ?? string.Empty))
        return;

      // The status last reported is taken from between "(«" and "»)" in the send-report text. For
      // example, "Sent («X»)" gives "X".
      var sendReport = (_dataContextHelper.GetValueOrDefault<string>(ar, SstuSendReport) ?? string.Empty).Trim();
      string statusVal = null;
      if (sendReport.Length > 0)
      {
        var crt = "(«";
        var cmp = "»)";
        var startIx = sendReport.IndexOf(crt, StringComparison.OrdinalIgnoreCase);
        if (startIx >= 0)
        {
          var endIx = sendReport.IndexOf(cmp, startIx + crt.Length, StringComparison.OrdinalIgnoreCase);
          if (endIx >= 0)
          {
            statusVal = sendReport.Substring(startIx + crt.Length, endIx - startIx - crt.Length).Trim();
          }
        }
      }
      // Need-report becomes 1 when nothing was ever reported, or when the bracketed status differs
      // from the current status under a case-sensitive comparison. Text without both markers
      // leaves statusVal null and changes nothing.
      if (sendReport.Length == 0 || ((statusVal!=null) && !statusVal.Equals((string)ar[SstuStatus])))
        ar[SstuNeedReport] = 1;
    }
  }
}

/*
 * Writes audit protocol rows describing user operations to the database in background tasks. Write
 * and WriteBuf copy the caller's data, ask the override whether protocol writing is active, and
 * wait on a shared semaphore for a slot. They then start an unawaited task that opens a fresh DI
 * scope, builds the rows through WriteInternal, saves them, and retries every 500 ms while the
 * failure is a transient database error. The client address, user id, app name and current
 * ExtProtContext are read on the calling thread before the task starts. SetContext replaces the
 * per-instance context that later writes pick up.
 */
using CacheExtProt.Model;

using Briraria.Delo.Abstractions.Cfg;
using Briraria.Delo.Abstractions.ExtProt;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Daemons;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Settings.ExtendedProtocol;
using Briraria.Platform.AppCache;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System.Data.Common;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Briraria.Delo.Platform.Storage.Services.Prot;

/// <summary>
/// Implements IExtProtWrite by queuing rows that are saved after the public write methods have
/// already returned, so callers never see save errors.
/// </summary>
internal class ExtProtWriteDelo : IExtProtWrite
{
    private readonly ApplicationInfo _applicationInfo;
    private readonly IHttpContextAccessor _accessor;
    private readonly ILogger _logger;
    private readonly IAppSettings _appSettings;
    private readonly IDbDateTime _dbDateTime;
    private readonly UserCachingService _userCachingService;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly DbModelCachingService<IDataContext> _dbModelCachingService;
    private readonly BrirariaObjectCachingService _brirariaObjectCachingService;
    private readonly Overrides.IExtProtOverride _extProtOverride;
    /// <summary>
    /// Set through SetContext and read at each write call; when its IsnUser or Process is set, it
    /// takes precedence over the HTTP user and the app name.
    /// </summary>
    private ExtProtContext? _extProtContext;

    public ExtProtWriteDelo(
        IOptions<ApplicationInfo> applicationInfo,
        IHttpContextAccessor accessor,
        ILogger<ExtProtWriteDelo> logger,
        IAppSettings appSettings,
        IDbDateTime dbDateTime,
        UserCachingService userCachingService,
        IServiceScopeFactory serviceScopeFactory,
        DbModelCachingService<IDataContext> dbModelCachingService,
        BrirariaObjectCachingService brirariaObjectCachingService,
        Overrides.IExtProtOverride extProtOverride)
    {
        _applicationInfo = applicationInfo.Value;
        _accessor = accessor;
        _logger = logger;
        _appSettings = appSettings;
        _dbDateTime = dbDateTime;
        _userCachingService = userCachingService;
        _serviceScopeFactory = serviceScopeFactory;
        _dbModelCachingService = dbModelCachingService;
        _brirariaObjectCachingService = brirariaObjectCachingService;
        _extProtOverride = extProtOverride;
    }

    /// <summary>
    /// Host name taken from COMPUTERNAME on Windows and from HOSTNAME elsewhere; it becomes the
    /// Machine value when there is no HTTP connection to read an address from.
    /// </summary>
    static readonly string? _machine = Environment.GetEnvironmentVariable(
        System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)
            ? "COMPUTERNAME"
            : "HOSTNAME");

    /// <summary>
    /// Resolves the address stored in the Machine column, falling back to the host name outside a
    /// request.
    /// </summary>
    private string? RemoteIpAddress()
    {
        if (_accessor == null || _accessor.HttpContext?.Connection == null)
            return _machine;

        const string XForwardedForHeader = "X-Forwarded-For";
        // The header names the client only when a proxy on this machine forwards the call.
        if (_accessor.HttpContext.Connection.RemoteIpAddress is { } peer && IPAddress.IsLoopback(peer)
            && _accessor.HttpContext.Request.Headers.TryGetValue(XForwardedForHeader, out var header))
        {
            _logger.LogDebug(string.Format(ExtProtMessages.RemoteIpAddressHeader, XForwardedForHeader));
            var h = header[0]!;
            return h.Contains(':') ? h[..h.IndexOf(':')] : h;
        }
        _logger.LogDebug(ExtProtMessages.RemoteIpAddressHTTP);
        // May return null when the connection has no remote address.
        return _accessor.HttpContext?.Connection?.RemoteIpAddress?.ToString();
    }

    private string GetApp()
    {
        // Returns null when there is no request user, so WriteInternal falls back to the
        // application name.
        if (_accessor == null || _accessor.HttpContext?.User == null)
            return null!;

        return _accessor.HttpContext!.User!.GetApp()!;
    }

    /// <summary>
    /// Maps an operation to its localized display name; for example, Read is shown as the view name
    /// and GetHistory as the print name. An unknown value throws, and inside the background task
    /// that is logged and not retried because it is not transient.
    /// </summary>
    private static string GetOperTypeName(ExtProtOperation operation)
        => operation switch
        {
            ExtProtOperation.Login => ExtProtMessages.OperationLogin,
            ExtProtOperation.Logout => ExtProtMessages.OperationLogout,
            ExtProtOperation.Read => ExtProtMessages.OperationView,
            ExtProtOperation.Create => ExtProtMessages.OperationCreate,
            ExtProtOperation.Update => ExtProtMessages.OperationUpdate,
            ExtProtOperation.Delete => ExtProtMessages.OperationDelete,
            ExtProtOperation.GetHistory => ExtProtMessages.OperationPrint,
            ExtProtOperation.Search => ExtProtMessages.OperationSearch,
            ExtProtOperation.CustomOper => ExtProtMessages.OperationExecute,
            _ => throw new InvalidOperationException()
        };

    /// <summary>
    /// Looks only at the exception and its direct inner exception; a transient DbException nested
    /// deeper is not recognised, so no retry happens.
    /// </summary>
    private static bool IsTransient(Exception ex)
        => ex is DbException { IsTransient: true } || ex.InnerException is DbException { IsTransient: true };

    /// <summary>
    /// Добавление строки в буфер (базу еще не сэйвили)
    /// </summary>
    private async Task WriteInternal(
        IDataContextExtProt db,
        long? contextUserId,
        string? remoteIpAddress,
        ExtProtContext? extProtContext,
        ExtProtInfo info,
        OperResult operResult,
        string? operComment = null,
        string? app = null)
    {
        // Both start empty, so when no user can be resolved the row gets empty strings rather than
        // nulls.
        var operUser = string.Empty;
        var operUserName = string.Empty;

        // For a failed login or logout, the operation description is written as the user id as-is,
        // with no user lookup.
        if ((info.Oper == ExtProtOperation.Login ||
            info.Oper == ExtProtOperation.Logout) &&
            operResult == OperResult.Fail)
        {
            operUser = info.operDesc;
        }
        else if (extProtContext?.IsnUser != null)
        {
            var user = await _userCachingService.GetUserAsync(extProtContext.IsnUser.Value);
            if (user != null)
            {
                operUser = user.UserCl.ClassifName;
                operUserName = user.UserCl.SurnamePatron;
            }
        }
        else if (contextUserId != null)
        {
            var user = await _userCachingService.GetUserAsync(contextUserId.Value);
            if (user != null)
            {
                operUser = user.UserCl.ClassifName;
                operUserName = user.UserCl.SurnamePatron;
            }
        }
        else if (info.Oper == ExtProtOperation.Login && !string.IsNullOrEmpty(info.operDesc) && long.TryParse(info.operDesc, out var isnUser))
        {
            var user = await _userCachingService.GetUserAsync(isnUser);
            if (user != null)
            {
                operUser = user.UserCl.ClassifName;
                operUserName = user.UserCl.SurnamePatron;
            }
        }

        var extProt = db.CreateExtProt();

        string? kindObject = null;
        string? kindParentObject = null;

        // Missing descriptions are filled from the cached object catalog's Comments by kind. This
        // mutates info, which is the copy made in Write or WriteBuf, so the caller's object stays
        // unchanged.
        var brirariaObject = await _brirariaObjectCachingService.GetOrAddAsync();
        if (string.IsNullOrEmpty(info.objDesc) && brirariaObject.BrirariaObjectsById.TryGetValue(info.kind, out var objectValue))
            info.objDesc = objectValue.Comments;
        if (string.IsNullOrEmpty(info.parentObjDesc) && info.parentKind.HasValue && brirariaObject.BrirariaObjectsById.TryGetValue(info.parentKind.Value, out var objectValueParent))
            info.parentObjDesc = objectValueParent.Comments;

        // For Search the KindObject column holds the operation description instead of an object
        // description, and the parent column stays null.
        if (info.Oper == ExtProtOperation.Search)
        {
            kindObject = info.operDesc;
        }
        else
        {
            if (!string.IsNullOrEmpty(info.objDesc))
                kindObject = info.objDesc;
            if (!string.IsNullOrEmpty(info.parentObjDesc))
                kindParentObject = info.parentObjDesc;
        }

        // A successful ordinary object operation with no message stores its description as the
        // result comment; failures, logins, logouts and searches keep only an explicit message.
        if (string.IsNullOrEmpty(operComment) &&
            operResult == OperResult.Success &&
            info.Oper != ExtProtOperation.Login &&
            info.Oper != ExtProtOperation.Logout &&
            info.Oper != ExtProtOperation.Search)
        {
            operComment = info.operDesc;
        }

        var dbModel = await _dbModelCachingService.GetOrAddAsync();

        // Process name precedence: context Process, then the request user's app, then the
        // configured application name; the result is then cut to the column sizes.
        var process = string.IsNullOrEmpty(extProtContext?.Process) ?
            !string.IsNullOrEmpty(app) ? app : _applicationInfo.Name : extProtContext?.Process;

        (kindObject, kindParentObject, operComment, process, operUser) = SliceColumnsLength(
            dbModel,
            kindObject!,
            kindParentObject!,
            operComment!,
            process!,
            operUser);

        // The timestamp comes from the database time service in UTC rather than from the local
        // clock.
        extProt.DateTime = await _dbDateTime.UtcNowAsync();
        extProt.Machine = remoteIpAddress;
        extProt.UserId = operUser;
        extProt.UserName = operUserName;
        extProt.Process = process;
        extProt.KindObject = kindObject;
        extProt.IsnObject = info.isn;
        extProt.KindParentObject = kindParentObject;
        extProt.IsnParentObject = info.parentIsn;
        extProt.OperName = GetOperTypeName(info.Oper);
        extProt.OperResult = operResult == OperResult.Success ? ExtProtMessages.ExtProtResultSuccess : ExtProtMessages.ExtProtResultFail;
        extProt.ResultComment = operComment;

        db.SetAddedState(extProt);
    }

    /// <summary>
    /// Column lengths are cached in static fields shared by all instances; 0 means not yet loaded.
    /// </summary>
    private static long _kindObjectLength = default;
    private static long _kindParentObjectLength = default;
    private static long _resultCommentLength = default;
    private static long _processLength = default;
    private static long _userIdLength = default;

    /// <summary>
    /// Обрезка строк по длине.
    /// Применяется для выполнения ограничений БД по максимальной длине некоторых строк.
    /// </summary>
    private static (string kindObject, string kindParentObject, string operComment, string process, string userId) SliceColumnsLength(
        Briraria.Platform.AppCache.Model.DbModel dbModel,
        string kindObject,
        string kindParentObject,
        string operComment,
        string process,
        string userId)
    {
        // Each length is fetched from the cached DB model on first use; a column reported as
        // length 0 is queried again on every call.
        if (_kindObjectLength == default)
            _kindObjectLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IExtProt), nameof(IExtProt.KindObject));
        if (_kindParentObjectLength == default)
            _kindParentObjectLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IExtProt), nameof(IExtProt.KindParentObject));
        if (_resultCommentLength == default)
            _resultCommentLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IExtProt), nameof(IExtProt.ResultComment));
        if (_processLength == default)
            _processLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IExtProt), nameof(IExtProt.Process));
        if (_userIdLength == default)
            _userIdLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IExtProt), nameof(IExtProt.UserId));

        // Plain truncation: with a KindObject limit of 64, a 100-character value keeps its first
        // 64 characters.
        if (!string.IsNullOrEmpty(kindObject) && kindObject.Length > _kindObjectLength)
            kindObject = kindObject[..Convert.ToInt32(_kindObjectLength)];
        if (!string.IsNullOrEmpty(kindParentObject) && kindParentObject.Length > _kindParentObjectLength)
            kindParentObject = kindParentObject[..Convert.ToInt32(_kindParentObjectLength)];
        if (!string.IsNullOrEmpty(operComment) && operComment.Length > _resultCommentLength)
            operComment = operComment[..Convert.ToInt32(_resultCommentLength)];
        if (!string.IsNullOrEmpty(userId) && userId.Length > _userIdLength)
            userId = userId[..Convert.ToInt32(_userIdLength)];

        // Long process names keep a prefix plus a hash, so that different long names stay
        // distinguishable. MD5 hex is 32 characters: with a limit of 64, mdLen = 64 - 32 - 1 = 31,
        // giving 31 characters, then ";", then 32 hex characters, which is 64 in total.
        if (!string.IsNullOrEmpty(process) && process.Length > _processLength)
        {
            using var md5 = MD5.Create();
            byte[] inputBytes = Encoding.UTF8.GetBytes(process);
            var hashStr = Convert.ToHexString(md5.ComputeHash(inputBytes));

            long mdLen = _processLength - hashStr.Length - 1;
            process = process[..Convert.ToInt32(mdLen)] + ";" + hashStr;
        }

        return (kindObject, kindParentObject, operComment, process, userId);
    }

    /// <summary>
    /// Returns as soon as the task is started; a failed save is only logged.
    /// </summary>
    public void Write(ExtProtInfo info, OperResult operResult, string? message = null)
    {
        (string? remoteIpAddress, long? contextUserId) = GetValues();

        // The copy isolates the background row from later changes by the caller, and the caller's
        // object from the description filling done in WriteInternal.
        var copyInfo = new ExtProtInfo()
        {
            classifName = info.classifName,
            isn = info.isn,
            kind = info.kind,
            objDesc = info.objDesc,
            Oper = info.Oper,
            operDesc = info.operDesc,
            parentIsn = info.parentIsn,
            parentObjDesc = info.parentObjDesc,
            parentKind = info.parentKind,
        };

        // The "Default" protocol setting is passed to the override, which makes the final decision
        // for this entry.
        var config = _appSettings.Get<ProtocolCfg>("Default");
        var isActive = config.IsActive;
        if (!_extProtOverride.IsActive(isActive, copyInfo))
            return;

        // The daemon's semaphore limits how many writes are pending at once. Wait blocks the
        // calling thread and logs a warning each second until a slot frees up.
        var semaphore = ExtProtSemReloadDaemon.Semaphore;
        while (true)
        {
            var semResult = semaphore.Semaphore.Wait(1000);
            if (semResult)
                break;
            _logger.LogWarning("WritePool Semaphore timeout after 1 second.");
        }

        // App and context are captured now, because SetContext may change the field before the
        // task runs.
        var app = GetApp();
        var extProtContext = _extProtContext;

        // The task is not awaited. Its finally releases the semaphore slot exactly once, whether
        // the save succeeds or is given up.
        var task1 = Task.Run(async () =>
        {
            try
            {
                while (true)
                {
                    // A new scope and data context per attempt means a failed attempt's tracked
                    // entity is discarded and the retry starts clean.
                    using var scope = _serviceScopeFactory.CreateScope();
                    var db = scope.ServiceProvider.GetRequiredService<IDataContextExtProt>();
                    try
                    {
                        await WriteInternal(
                        db,
                        contextUserId,
                        remoteIpAddress,
                        extProtContext,
                        copyInfo,
                        operResult,
                        message,
                        app);

                        await db.SaveChangesAsync();
                        break;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, ExtProtMessages.LogError);
                        // Non-transient errors drop the entry after logging. Transient ones retry
                        // every 500 ms with no attempt limit, holding the semaphore slot the whole
                        // time.
                        if (!IsTransient(ex))
                            break;
                        await Task.Delay(500);
                    }
                }
            }
            finally
            {
                semaphore.Semaphore.Release();
            }
        });
    }

    /// <summary>
    /// Same flow as Write, but all entries that pass the override are saved in one
    /// SaveChangesAsync, so each attempt stores all of them or none.
    /// </summary>
    public void WriteBuf(IEnumerable<ExtProtInfo> list, OperResult operResult, string? message = null)
    {
        (string? remoteIpAddress, long? contextUserId) = GetValues();

        var copyList = new List<ExtProtInfo>();
        var config = _appSettings.Get<ProtocolCfg>("Default");
        var isActive = config.IsActive;
        foreach (var item in list)
        {
            var copyInfo = new ExtProtInfo()
            {
                classifName = item.classifName,
                isn = item.isn,
                kind = item.kind,
                objDesc = item.objDesc,
                Oper = item.Oper,
                operDesc = item.operDesc,
                parentIsn = item.parentIsn,
                parentObjDesc = item.parentObjDesc,
                parentKind = item.parentKind,
            };
            // Entries are filtered one by one, so a batch can be partly recorded.
            if (_extProtOverride.IsActive(isActive, copyInfo))
                copyList.Add(copyInfo);
        }
        // When every entry is filtered out, the method returns without taking a semaphore slot.
        if (!copyList.Any())
            return;

        var semaphore = ExtProtSemReloadDaemon.Semaphore;
        while (true)
        {
            var semResult = semaphore.Semaphore.Wait(1000);
            if (semResult)
                break;
            _logger.LogWarning("WritePool Semaphore timeout after 1 second.");
        }

        var app = GetApp();
        var extProtContext = _extProtContext;

        var task = Task.Run(async () =>
        {
            try
            {
                while (true)
                {
                    using var scope = _serviceScopeFactory.CreateScope();
                    var db = scope.ServiceProvider.GetRequiredService<IDataContextExtProt>();
                    try
                    {
                        // On retry, every row of the batch is rebuilt in the fresh context.
                        foreach (var item in copyList)
                        {
                            await WriteInternal(
                                db,
                                contextUserId,
                                remoteIpAddress,
                                extProtContext,
                                item,
                                operResult,
                                message,
                                app);
                        }
                        await db.SaveChangesAsync();
                        break;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, ExtProtMessages.LogError);
                        if (!IsTransient(ex))
                            break;
                        await Task.Delay(500);
                    }
                }
            }
            finally
            {
                semaphore.Semaphore.Release();
            }
        });
    }

    /// <summary>
    /// Returns the previous context so the caller can restore it after a scoped operation.
    /// </summary>
    public ExtProtContext? SetContext(ExtProtContext context)
    {
        var result = _extProtContext;
        _extProtContext = context;
        return result;
    }

    /// <summary>
    /// Runs on the calling thread. The user id stays null when there is no request user or the
    /// claim cannot be read as an id.
    /// </summary>
    private (string? RemoteIpAddress, long? contextUserId) GetValues()
    {
        string? remoteIpAddress = RemoteIpAddress();

        long? contextUserId = null;
        if (_accessor?.HttpContext?.User != null)
        {
            if (UserCachingService.TryGetUserId(_accessor?.HttpContext?.User, out var userId))
            {
                contextUserId = userId;
            }
        }

        return (RemoteIpAddress: remoteIpAddress, contextUserId: contextUserId);
    }
}

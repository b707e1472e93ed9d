using Briraria.Delo.Platform.Storage.Model;

using Briraria.Platform.Storage.Middleware;

using Microsoft.EntityFrameworkCore.ChangeTracking;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

/// <summary>
/// дополнительная информация для проверки
/// </summary>
public sealed class ValidationLogicAdditionalInfo
{
    /// <summary>
    /// Both delegates are stored as given with no null check, so a caller that invokes them must
    /// handle a missing check itself.
    /// </summary>
    public ValidationLogicAdditionalInfo(Func<EntityEntry, MutationContext, IDataContext, DataContextHelperService, CancellationToken, Task> additionalCheckAsync, Action<EntityEntry> additionalCheckDelete)
    {
        AdditionalCheckAsync = additionalCheckAsync;
        // The delete check is synchronous and receives only the entry, unlike the save check,
        // which also gets the mutation context, data context and helper.
        AdditionalCheckDelete = additionalCheckDelete;
    }

    /// <summary>
    /// метод для дополнительных проверок в корне документа при добавлении и редактировании
    /// </summary>
    public Func<EntityEntry, MutationContext, IDataContext, DataContextHelperService, CancellationToken, Task> AdditionalCheckAsync { get; }

    /// <summary>
    /// метод для дополнительной проверки при удалении
    /// </summary>
    public Action<EntityEntry> AdditionalCheckDelete { get; }
}

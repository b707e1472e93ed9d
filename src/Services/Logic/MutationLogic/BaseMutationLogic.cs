/*
 * Serves as the base for handlers that process one changed EntityEntry during a save.
 * ApplyLogicAsync runs a fixed pipeline: log, pre-logic, rights check (unless turned off),
 * post-logic, protocol write, then every polymorphic corrector. Pre-logic, rights and post-logic
 * each run the subclass's override first, then extra services registered under the handler's type
 * and its direct base type. Fields that subclasses set in pre-logic are available to every later
 * step. The reverse and after-save hooks do nothing by default. The save helpers build a mutation
 * context from the current data context and user.
 */
using System.Runtime.CompilerServices;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Event;
using Briraria.Delo.Platform.Storage.Services.Logic.Correctors;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Platform.Storage.Caching;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
/// Базовый класс обработчиков мутаций.
/// </summary>
public abstract class BaseMutationLogic
{
    protected IServiceProvider ServiceProvider { get; }

    protected IMiddlewareContext Context { get; }

    /// <summary>
    /// Read from Context on each access, not stored.
    /// </summary>
    protected DeloContext DeloContext => Context.GetDeloContext();

    protected Model.IDataContext DataContext { get; }

    protected ILogger Logger { get; }

    protected ProtWrite ProtWrite { get; }

    protected EvntQueueItemWriter EventWrite { get; }

    /// <summary>
    /// Resolved from ServiceProvider on each access.
    /// </summary>
    protected IMemoryCacheService<Model.IDataContext> Cache => ServiceProvider.GetRequiredService<IMemoryCacheService<Model.IDataContext>>();

    protected DataContextHelperService DataContextHelper => ServiceProvider.GetRequiredService<DataContextHelperService>();

    /// <summary>
    /// Each access builds a new Lazy, so a resolved service is reused only through that one
    /// returned instance.
    /// </summary>
    protected Lazy<MutationHelperService> MutationHelper => new(() => ServiceProvider.GetRequiredService<MutationHelperService>());

    protected UserRightsHelperService UserRightsHelperService { get; }

    protected Briraria.Platform.DbDateTime.IDbDateTime DbDateTime => ServiceProvider.GetRequiredService<Briraria.Platform.DbDateTime.IDbDateTime>();

    protected User User => Context.GetDeloContext().User;

    /// <summary>
    /// Nullable Value throws InvalidOperationException when IsnLclassif is null.
    /// </summary>
    protected long UserId => User.UserCl.IsnLclassif!.Value;

    /// <summary>
    /// Filled by subclasses; ArRubricValueMutationLogic adds one entry per pre-logic call.
    /// </summary>
    protected List<MutationEntry> Entries = new();

    private readonly IEnumerable<IPolymorphicCorrector> _polymorphicCorrectors;

    public BaseMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context)
    {
        ServiceProvider = serviceProvider;
        // The cast throws InvalidCastException if context.Db does not implement
        // Model.IDataContext.
        DataContext = (Model.IDataContext)context.Db;
        Context = context;
        Logger = serviceProvider.GetRequiredService<ILogger<BaseMutationLogic>>();
        _polymorphicCorrectors = serviceProvider.GetServices<IPolymorphicCorrector>();
        // DataContextHelper resolves through ServiceProvider, so ServiceProvider must be assigned
        // before this line.
        UserRightsHelperService = DataContextHelper.UserRightsHelper();
        ProtWrite = serviceProvider.GetRequiredService<ProtWrite>();
        EventWrite = serviceProvider.GetRequiredService<EvntQueueItemWriter>();
    }

    /// <summary>
    /// Ошибка запрета доступа к сущности.
    /// </summary>
    protected static Exception DeniedEntityAccessException(string name, [CallerMemberName] string callerName = "")
    {
        // CallerMemberName fills callerName with the calling member's name. It is formatted into
        // the message together with the entity name.
        var message = string.Format(SystemErrors.MutationDeniedType, callerName, name);

        return new Exceptions.DeniedEntityAccessException(message);
    }

    /// <summary>
    /// Ошибка с текстом из ресурсов.
    /// </summary>
    /// <typeparam name="E">Тип ошибки.</typeparam>
    /// <param name="key">Ключ ресурса с параметрами.</param>
    /// <param name="argsKeys">Ключи параметров.</param>
    /// <returns>Ошибка.</returns>
    protected static BusinessLogicException BusinessErrorLoc<E>(string key, params object[] argsKeys) where E : BusinessLogicException
        => ErrorHelper.MutationLogicBusinessError<E>(key, argsKeys);

    /// <summary>
    /// Логирование начала обработки типа сущности.
    /// </summary>
    private void LogStartInfo(EntityEntry entityEntry)
    {
        // Logs the runtime type name of the entity and its entry state.
        Logger.LogInformation(string.Format(LogMessages.LogStartInfo,
            entityEntry.Entity.GetType().Name, entityEntry.State.ToString()));
    }

    /// <summary>
    /// Получение контекста для мутации.
    /// </summary>
    /// <param name="cancellationToken">Токен отмены.</param>
    /// <returns>Контекст для мутации.</returns>
    protected Briraria.Platform.Storage.Middleware.MutationContext GetMutationContext(CancellationToken cancellationToken = default(CancellationToken))
        => MiddlewareHelper.CreateMutationContext(DataContext, User, false, DeloContext.ViewContext, null, ExtProtOperationType.None, cancellationToken);

    /// <summary>
    /// Сохранение изменений на основной контекст данных.
    /// </summary>
    /// <param name="configureContext">Вызывается для дополнительной настройки контекста для мутации.</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    protected async Task SaveChangesAsync(Action<IMiddlewareContext> configureContext = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        var mutationContext = GetMutationContext(cancellationToken);

        // The optional callback can change the freshly built context before it is used.
        configureContext?.Invoke(mutationContext);

        // Saves on the handler's own DataContext, with ServiceProvider and the prepared context.
        await DataContext.SaveChangesAsync(ServiceProvider, mutationContext);
    }

    /// <summary>
    /// Сохранение изменений на отдельный scoped-контекст данных.  
    /// </summary>
    /// <param name="fillData">Заполнение данных.</param>
    /// <param name="configureContext">Вызывается для дополнительной настройки контекста для мутации.</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    [Obsolete("Используйте метод с передачей ServiceProvider")]
    protected async Task SaveScopedChangesAsync(Func<Model.IDataContext, Task> fillData, Action<IMiddlewareContext> configureContext = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        var mutationContext = GetMutationContext(cancellationToken);

        configureContext?.Invoke(mutationContext);

        // The delegate receives a data context; the non-obsolete overload below gives a service
        // provider instead.
        await DataContextHelper.SaveScopedChangesAsync(mutationContext, fillData);
    }

    /// <summary>
    /// Сохранение изменений на отдельный scoped-провайдер служб.  
    /// </summary>
    /// <param name="fillData">Заполнение данных.</param>
    /// <param name="configureContext">Вызывается для дополнительной настройки контекста для мутации.</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    protected async Task SaveScopedChangesAsync(Func<IServiceProvider, Task> fillData, Action<IMiddlewareContext> configureContext = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        var mutationContext = GetMutationContext(cancellationToken);

        configureContext?.Invoke(mutationContext);

        await DataContextHelper.SaveScopedChangesAsync(mutationContext, fillData);
    }

    /// <summary>
    /// Each subclass supplies its own rights rules.
    /// </summary>
    protected abstract Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken));

    protected async Task CheckRightsInnerAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        await CheckRightsAsync(entityEntry, cancellationToken);

        // After the subclass check, every IMutationRightsAsync registered under this handler's
        // type or its direct base type runs too.
        await ApplyAdditionalAsync<IMutationRightsAsync>(entityEntry,
            async (logic, context, ee, ct) => await logic.CheckAsync(context, ee, ct), cancellationToken);
    }

    protected virtual Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        return Task.CompletedTask;
    }

    protected virtual Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        return Task.CompletedTask;
    }

    private async Task ApplyAdditionalAsync<T>(
        EntityEntry entityEntry, 
        Func<T, IMiddlewareContext, EntityEntry, CancellationToken, Task> action,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        // First runs the services keyed by the concrete handler type, then those keyed by its
        // direct base type only. For ArRcValueMutationLogic this means services keyed by
        // ArRcValueMutationLogic, then those keyed by BaseDocRcMutationLogic. Services keyed by
        // BasePrjDocMutationLogic are never run.
        var implsInherited = ServiceProvider.GetKeyedServices<T>(GetType());

        foreach (var pre in implsInherited)
        {
            await action(pre, Context, entityEntry, cancellationToken);
        }

        var type = GetType().BaseType;

        // A handler that derives straight from BaseMutationLogic runs only its own keyed services.
        // Services keyed by BaseMutationLogic never run.
        if (type == typeof(BaseMutationLogic))
        {
            return;
        }

        var impls = ServiceProvider.GetKeyedServices<T>(type);

        foreach (var pre in impls)
        {
            await action(pre, Context, entityEntry, cancellationToken);
        }
    }

    protected async Task ApplyPreLogicInnerAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        // The override runs before the keyed IMutationPreLogic services, so those services see the
        // fields it set.
        await ApplyPreLogicAsync(entityEntry, cancellationToken);

        await ApplyAdditionalAsync<IMutationPreLogic>(entityEntry, 
            async (logic, context, ee, ct) => await logic.ApplyAsync(context, ee, ct), cancellationToken);
    }

    protected async Task ApplyPostLogicInnerAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        // The override runs before the keyed IMutationPostLogic services.
        await ApplyPostLogicAsync(entityEntry, cancellationToken);

        await ApplyAdditionalAsync<IMutationPostLogic>(entityEntry, 
            async (logic, context, ee, ct) => await logic.ApplyAsync(context, ee, ct), cancellationToken);
    }

    /// <summary>
    /// Does nothing by default; it runs after post-logic.
    /// </summary>
    protected virtual Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing by default; ArRcValue and ArRubricValue handlers override it to save the DocRc.
    /// </summary>
    public virtual async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Вызывает какую-либо бизнес-логику для мутации переданной сущности.
    /// </summary>
    /// <param name="entityEntry">Сущность, которую нужно обработать.</param>
    /// <param name="cancellationToken">Токен, позволяющий приостановить выполнение операции.</param>
    /// <returns>Задача, выполняющая обработку сущности.</returns>
    public async Task ApplyLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        LogStartInfo(entityEntry);

        // Pre-logic runs before the rights check, so fields it sets, such as DocRc or Dossier, are
        // available to CheckRightsAsync.
        await ApplyPreLogicInnerAsync(entityEntry, cancellationToken);

        // Only an explicit false turns the rights check off.
        if (Context.GetVerifyRights() != false)
        {
            await CheckRightsInnerAsync(entityEntry, cancellationToken);
        }

        await ApplyPostLogicInnerAsync(entityEntry, cancellationToken);

        await WriteProtAsync(entityEntry, cancellationToken);

        // Every registered corrector runs for each entry, after the protocol write.
        foreach (var corrector in _polymorphicCorrectors)
        {
            await corrector.FixPolymorphicKeyAsync(entityEntry, cancellationToken);
        }
    }

    /// <summary>
    /// Вызывает какую-либо бизнес-логику для мутации переданной сущности после сохранения.
    /// </summary>
    /// <param name="entityEntry">Сущность, которую нужно обработать.</param>
    /// <param name="cancellationToken">Токен, позволяющий приостановить выполнение операции.</param>
    /// <returns>Задача, выполняющая обработку сущности.</returns>
    public virtual Task ApplyLogicAfterAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        // Per-entry hook after saving; does nothing by default.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Вызывает бизнес-логику после сохранения.
    /// </summary>
    /// <param name="cancellationToken">Токен, позволяющий приостановить выполнение операции.</param>
    /// <returns>Задача, выполняющая обработку.</returns>
    public virtual Task ApplyLogicAfterAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        // Hook after saving with no entry; does nothing by default.
        return Task.CompletedTask;
    }
}

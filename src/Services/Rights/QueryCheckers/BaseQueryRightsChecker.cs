using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;
using System.Runtime.CompilerServices;
using Briraria.Delo.Platform.Storage.Extensions;

using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

/// <summary>
/// Базовый класс для проверщиков прав доступа для чтения
/// </summary>
public abstract class BaseQueryRightsChecker
{
    /// <summary>
    /// Пользователь, для которого выполняется проверка прав
    /// </summary>
    protected User User { get; }
    /// <summary>
    /// Внутренний идентификатор пользователя, для которого выполняется проверка прав
    /// </summary>
    protected long UserId => User.UserCl.IsnLclassif!.Value;

    /// <summary>
    /// Поставщик сервисов
    /// </summary>
    protected IServiceProvider ServiceProvider { get; }
    /// <summary>
    /// Контекст данных EF
    /// </summary>
    protected IDataContext DataContext => ServiceProvider.GetRequiredService<IDataContext>();

    /// <summary>
    /// Конструктор класса <see cref="BaseQueryRightsChecker"/>
    /// </summary>
    public BaseQueryRightsChecker(IServiceProvider serviceProvider, User user)
    {
        // UserId reads the classifier identifier with a null-forgiving Value, so a user whose
        // identifier is absent throws when UserId is first read, not here.
        User = user;
        // DataContext is resolved from this provider on every access rather than stored, so its
        // lifetime follows the provider's scope.
        ServiceProvider = serviceProvider;
    }

    /// <summary>
    /// Метод добавления проверки прав доступа для чтения
    /// </summary>
    /// <typeparam name="TEntity">Тип сущности</typeparam>
    /// <param name="context">Контекст запроса</param>
    protected virtual void AddRightsCheckInner<TEntity>(QueryContext<TEntity> context)
    {
    }

    /// <summary>
    /// Исключение для обозначения недопустимого типа
    /// </summary>
    /// <typeparam name="T">Тип сущности</typeparam>
    /// <param name="callerName">Имя метода, из которого вызывается исключение</param>
    /// <returns>Экземпляр исключения</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    protected Exception WrongTypeException<T>([CallerMemberName] string callerName = "")
        => new ArgumentOutOfRangeException(string.Format(SystemErrors.WrongType, callerName, typeof(T).Name, GetType().Name));

    /// <summary>
    /// Исключение для недопустимого объекта или атрибута
    /// </summary>
    /// <typeparam name="T">Тип сущности</typeparam>
    /// <param name="callerName">Имя метода, из которого вызывается исключение</param>
    /// <returns>Экземпляр исключения</returns>
    /// <exception cref="DeniedEntityAccessException"></exception>
    protected static Exception DeniedEntityAccessException<T>([CallerMemberName] string callerName = "")
        => new DeniedEntityAccessException(string.Format(SystemErrors.ReadDeniedType, callerName, typeof(T).Name));

    /// <summary>
    /// Признак пропуска проверки прав доступа для операций мутирования
    /// </summary>
    protected virtual bool SkipCheckRightsForMutation => false;

    /// <summary>
    /// Метод для дозагрузки данных перед верификацией прав доступа
    /// </summary>
    /// <typeparam name="TEntity">Тип объекта</typeparam>
    /// <param name="context">Контекст запроса данных</param>
    /// <returns>Задача для ожидания выполнения</returns>
    protected virtual Task AddRightsCheckInnerAsync<TEntity>(QueryContext<TEntity> context)
    {
        // Subclasses that need nothing loaded ahead keep this completed task, so the awaiting
        // caller goes straight on to the synchronous check.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Проверка прав доступа
    /// </summary>
    /// <typeparam name="T">Тип сущности</typeparam>
    /// <param name="context">Контекст запроса</param>
    /// <returns>Задача для ожидания проверки</returns>
    public async Task AddRightsCheckAsync<T>(QueryContext<T> context)
    {
        // Write requests return here before any other check when the subclass opts in via
        // SkipCheckRightsForMutation, so even a request that asks for verification gets no
        // restriction on mutations; the base default of false never skips.
        if (SkipCheckRightsForMutation &&
            context.GetDeloContext().GqlOperationType is GraphQLParser.AST.OperationType.Mutation)
            return;

        // Only an explicit false skips the checks; any other result from GetVerifyRights lets them
        // run, so a missing flag means rights are verified.
        if (context.GetVerifyRights() == false)
            return;

        // The asynchronous hook runs first so that data it loads ahead of time is available when
        // the synchronous restrictions are added; reversing the two calls would let
        // AddRightsCheckInner run without that data.
        await AddRightsCheckInnerAsync(context);

        // Both hooks do nothing in the base class, so a subclass that overrides neither leaves the
        // query unrestricted.
        AddRightsCheckInner(context);
    }

    /// <summary>
    /// Проверка прав доступа на выборку отношения
    /// </summary>
    /// <typeparam name="T">Тип сущности для проверки</typeparam>
    /// <param name="context">Контекст запроса</param>
    /// <returns>Задача для ожидания проверки</returns>
    public virtual Task ApplyReverseAsync<T>(QueryContext<T> context)
    {
        // The base implementation adds no restriction for relation selection; subclasses override
        // it to limit which linked records may be read.
        _ = context;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Признак того, что объект загружен через Single из навигации
    /// </summary>
    /// <typeparam name="T">Тип элемента навигации</typeparam>
    /// <param name="context">Контекст мидлварки</param>
    /// <returns></returns>
    public static bool IsLinked<T>(IMiddlewareContext context) =>
        context.GetCallInfo() != null && context.GetCallInfo()!.IsLoadedAsLinked &&
        context.GetCallInfo()!.OwnersIsType<T>();

    /// <summary>
    /// Признак того, что объект загружен через Single из навигации
    /// </summary>
    /// <param name="context">Контекст мидлварки</param>
    /// <returns></returns>
    public static bool IsLinked(IMiddlewareContext context) =>
        context.GetCallInfo() != null && context.GetCallInfo()!.IsLoadedAsLinked;
}

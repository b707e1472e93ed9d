/*
 * Keeps per-request state in the UserData dictionary of an IMiddlewareContext, so separate
 * middleware steps of one request can hand data to each other. Each kind of state has its own key:
 * fixed dotted strings for the DELO context, registration result, versions, storage types, file
 * accesses, visited ids, entity states and temporary columns, and a lowerCamel name derived from
 * the class for typed custom arguments. Getters return null, false, 0 or an empty sequence when
 * the matching setter never ran in the request. Collections are created on the first set and then
 * changed in place. The two save-context modes share one key, so only the last one set is
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Common;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Extensions;

/// <summary>
/// Класс расширения <see cref="IMiddlewareContext"/>.
/// </summary>
public static class MiddlewareContextExtensions
{
    /// <summary>
    /// These keys hold private state. They contain dots, while GetArgumentName builds keys from
    /// bare type names that have no dots, so a typed custom argument can never overwrite one of
    /// these entries.
    /// </summary>
    private const string RegisterDocResultKey = "Briraria.Delo.Platform.RegisterDocResultKey";
    private const string RefFileAccessesName = "Briraria.Delo.Platform.RefFileAccessesName";
    private const string VISITED_LIST_CACHE = "Briraria.Delo.Platform.VISITED_LIST_CACHE";
    private const string WillBeVersionName = "Briraria.Delo.PlatformWillBeVersionName";
    private const string RefFileOriginalStorageTypeName = "Briraria.Delo.PlatformRefFileOriginalStorageTypeName";
    private const string EntityStateName = "Briraria.Delo.Platform.EntityStateName";
    private const string TemporaryColumnName = "Briraria.Delo.Platform.TemporaryColumnName";

    /// <summary>
    /// Ключ пользовательского контекста для доступа к идентификатору типа файла
    /// <see cref="RefFile"/>.
    /// </summary>
    public const string RefFileRefFileTypeUserDataKey = "Briraria.Delo.RefFile.RefFileType.UserDataKey";

    /// <summary>
    /// Ключ пользовательского контекста для доступа к имени типа файла
    /// <see cref="RefFileType"/>.
    /// </summary>
    public const string RefFileRefFileTypeNameUserDataKey = "Briraria.Delo.RefFile.RefFileTypeName.UserDataKey";

    /// <summary>
    /// ДЕЛО.Контекст.
    /// </summary>
    public static DeloContext GetDeloContext(this IMiddlewareContext context) =>
        context.UserData.GetValueOrDefault<string, DeloContext>("DELO_CONTEXT");

    /// <summary>
    /// Сохраняет контекст ДЕЛО в контексте запроса.
    /// </summary>
    /// <param name="context">Контекст запроса, переданный в middlware-компонент.</param>
    /// <param name="user">Пользователь, для которого открывается карточка.</param>
    /// <param name="operationType">Тип выполняемой в запросе операции.</param>
    public static void SetDeloContext(
        this IMiddlewareContext context, User user, ExtProtOperationType operationType)
    {
        // Every SetDeloContext overload writes the same "DELO_CONTEXT" key, so the last call in a
        // request wins and GetDeloContext reads that instance. The DeloContext is handed the live
        // UserData dictionary itself.
        var deloContext = new DeloContext(user, null, operationType, true, context.UserData);
        context.UserData["DELO_CONTEXT"] = deloContext;
    }

    /// <summary>
    /// Сохраняет контекст ДЕЛО в контексте запроса.
    /// </summary>
    /// <param name="context">Контекст запроса, переданный в middlware-компонент.</param>
    /// <param name="user">Пользователь, для которого открывается карточка.</param>
    /// <param name="operationType">Тип выполняемой в запросе операции.</param>
    /// <param name="viewContext">
    /// Личный контекст карточки (из запроса в приложение или из кеша
    /// контекстов).
    /// </param>
    public static void SetDeloContext(
        this IMiddlewareContext context,
        User user,
        ExtProtOperationType operationType,
        ViewContext viewContext)
    {
        // This differs from the first overload only in passing viewContext to the DeloContext; the
        // null moves one position later in the argument list.
        var deloContext = new DeloContext(user, viewContext, null, operationType, true, context.UserData);
        context.UserData["DELO_CONTEXT"] = deloContext;
    }

    /// <summary>
    /// Сохраняет контекст ДЕЛО в контексте запроса.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="user"></param>
    /// <param name="operationType"> <see cref="ExtProtOperationType"/></param>
    /// <param name="verifyRights">
    /// Флаг для выполнения проверки наличия прав доступа к документу.
    /// </param>
    public static void SetDeloContext(
        this IMiddlewareContext context,
        User user,
        ExtProtOperationType operationType,
        bool verifyRights)
    {
        // The rights flag is recorded before the DeloContext is built and stored. A caller that
        // passes HttpContext.VerifyRights here gets true unless the query said "false" or "0".
        context.SetVerifyRights(verifyRights);
        var deloContext = new DeloContext(user, null, operationType, true, context.UserData);
        context.UserData["DELO_CONTEXT"] = deloContext;
    }

    /// <summary>
    /// Сохраняет контекст ДЕЛО в контексте запроса.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="user"></param>
    /// <param name="operationType"> <see cref="ExtProtOperationType"/></param>
    /// <param name="viewContext">
    /// Личный контекст карточки (из запроса в приложение или из кеша
    /// контекстов).
    /// </param>
    /// <param name="verifyRights">
    /// Флаг для выполнения проверки наличия прав доступа к документу.
    /// </param>
    public static void SetDeloContext(
        this IMiddlewareContext context,
        User user,
        ExtProtOperationType operationType,
        bool verifyRights,
        ViewContext viewContext)
    {
        // This follows the same order as the overload without a view context: the flag first, then
        // the DeloContext carrying viewContext.
        context.SetVerifyRights(verifyRights);
        var deloContext = new DeloContext(user, viewContext, null, operationType, true, context.UserData);
        context.UserData["DELO_CONTEXT"] = deloContext;
    }

    /// <summary>
    /// Derives the UserData key for a custom argument type. It drops a leading "CustomArgument"
    /// prefix, appends the names of any generic type arguments, then lowercases the first
    /// character. For example, CustomArgumentRcSaveMode gives "rcSaveMode" and
    /// CustomArgumentSaveContextMode gives "saveContextMode". The key depends only on the type, so
    /// a request holds at most one argument per type.
    /// </summary>
    private static string GetArgumentName<T>()
        where T : class
    {
        var name = typeof(T).Name;

        if (name.StartsWith("CustomArgument"))
        {
            // The range starts at index 14, which is the length of "CustomArgument", so only that
            // prefix is removed.
            name = name[14..];
        }

        // For a generic type, Type.Name keeps the arity suffix, so Foo<string> becomes
        // "Foo`1String" here and "foo`1String" after lowercasing.
        if (typeof(T).GenericTypeArguments.Any())
        {
            foreach (var arg in typeof(T).GenericTypeArguments)
            {
                name += arg.Name;
            }
        }

        // The result is assembled from a one-character span and the rest of the name. char.ToLower
        // uses the current culture.
        char toLower = char.ToLower(name[0]);
        ReadOnlySpan<char> rest = name[1..];

        return string.Concat(new ReadOnlySpan<char>(in toLower), rest);
    }

    /// <summary>
    /// Добавляет в контекст middleware пользовательский аргумент.
    /// </summary>
    /// <typeparam name="T">Тип пользовательского аргумента.</typeparam>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="argument">Пользовательский аргумент.</param>
    public static void AddArgument<T>(this IMiddlewareContext context, T argument)
        where T : class
    {
        // Removing before adding makes this a replacement: a second argument of the same type
        // overwrites the first instead of hitting an existing key in Add.
        var name = GetArgumentName<T>();

        if (context.UserData.ContainsKey(name))
        {
            context.UserData.Remove(name);
        }

        context.UserData.Add(name, argument);
    }

    /// <summary>
    /// Возвращает пользовательский аргумент.
    /// </summary>
    /// <typeparam name="T">Тип пользовательского аргумента.</typeparam>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="argument">Переданный пользовательский аргумент.</param>
    /// <returns>Признак наличия пользовательского аргумента в коллекции.</returns>
    public static bool TryGetValue<T>(this IMiddlewareContext context, out T argument)
        where T : class
    {
        // The lookup uses the same type-derived key as AddArgument<T>, so the stored object comes
        // back unchanged. On a miss, the out value is null because T is a class.
        if (context.UserData.TryGetValue(GetArgumentName<T>(), out object findObj))
        {
            argument = (T)findObj;
            return true;
        }

        argument = default;
        return false;
    }

    /// <summary>
    /// Возвращает пользовательский аргумент.
    /// </summary>
    /// <typeparam name="T">Тип пользовательского аргумента.</typeparam>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <returns>Пользовательский аргумент.</returns>
    public static T GetValue<T>(this IMiddlewareContext context)
        where T : class
    {
        // Returns null when no argument of this type was added. A null passed to AddArgument also
        // reads back as null here, while TryGetValue<T> and ContainsKey<T> report it as present.
        if (context.UserData.TryGetValue(GetArgumentName<T>(), out object findObj))
        {
            return (T)findObj;
        }

        return null;
    }

    /// <summary>
    /// Проверяет наличие пользовательского аргумента в коллекции аргументов.
    /// </summary>
    /// <typeparam name="T">Тип пользовательского аргумента.</typeparam>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    public static bool ContainsKey<T>(this IMiddlewareContext context)
        where T : class =>
        context.UserData.ContainsKey(GetArgumentName<T>());

    /// <summary>
    /// Проверяет, что запрос пришел через GraphQL-ресолвер.
    /// </summary>
    /// <typeparam name="T">Тип связанной сущности.</typeparam>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    public static bool IsLinked<T>(this IMiddlewareContext context) =>
        context.GetCallInfo() is { } info
        && info.IsLoadedAsLinked
        && info.OwnersIsType<T>();

    /// <summary>
    /// Проверяет, что запрос пришел через GraphQL-ресолвер.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    public static bool IsLinked(this IMiddlewareContext context) =>
        context.GetCallInfo() is { } info && info.IsLoadedAsLinked;

    /// <summary>
    /// Сохраняет идентификатор зарегистрированной карточки (для автоматического обновления
    /// открытых контекстов карточки).
    /// </summary>
    public static void SetRegisterDocResult(this IMiddlewareContext context, long? isnDoc)
    {
        // An existing result object is updated in place, so an IRegisterDocResult already returned
        // by GetRegisterDocResult sees the new IsnDoc. A null isnDoc is stored as is.
        if (context.UserData.TryGetValue(RegisterDocResultKey, out object regres))
        {
            ((RegisterDocResult)regres).IsnDoc = isnDoc;
        }
        else
        {
            context.UserData.Add(RegisterDocResultKey, new RegisterDocResult { IsnDoc = isnDoc });
        }
    }

    /// <summary>
    /// Возвращает объект с результатом регистрации карточки.
    /// </summary>
    public static IRegisterDocResult GetRegisterDocResult(this IMiddlewareContext context)
    {
        // Returns null until SetRegisterDocResult has run in this request.
        if (context.UserData.TryGetValue(RegisterDocResultKey, out var obj))
        {
            return (RegisterDocResult)obj;
        }

        return null;
    }

    /// <summary>
    /// Указывает, что файл будет добавлен как версия вместо обычной ссылки в контекстах будет
    /// указан флаг contents_will_be_version.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="refFile">Файл для отметки.</param>
    public static void SetWillBeVersion(this IMiddlewareContext context, IRefFile refFile)
    {
        // The set is created with the first file and reused afterwards. Membership follows the
        // equality of the IRefFile instances, and marking the same file twice keeps one entry.
        if (!context.UserData.TryGetValue(WillBeVersionName, out object contentVersions))
        {
            context.UserData.Add(WillBeVersionName, new HashSet<IRefFile> { refFile });
        }
        else
        {
            var versions = (HashSet<IRefFile>)contentVersions;

            if (!versions.Contains(refFile))
            {
                versions.Add(refFile);
            }
        }
    }

    /// <summary>
    /// Указывает, что файл будет добавлен как версия вместо обычной ссылки в контекстах будет
    /// указан флаг contents_will_be_version.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="refFile">Файл для выбора.</param>
    public static bool WillBeVersion(this IMiddlewareContext context, IRefFile refFile)
    {
        // If no set exists yet, no file has been marked in this request, so every file reads as
        // not becoming a version.
        if (!context.UserData.TryGetValue(WillBeVersionName, out object contentVersions))
        {
            return false;
        }

        var versions = (HashSet<IRefFile>)contentVersions;

        return versions.Contains(refFile);
    }

    /// <summary>
    /// Сохраняет предыдущее состояние физического расположения блоба.
    /// </summary>
    /// <param name="context">Контекст запроса, переданный в middlware-компонент.</param>
    /// <param name="refFile">Файл хранилища.</param>
    /// <param name="storageType">Тип физического расположения блоба.</param>
    public static void SetRefFileOriginalStorageType(
        this IMiddlewareContext context, IRefFile refFile, FileContentStorageType storageType)
    {
        // One dictionary per request maps each file to a storage type. A later call for the same
        // file overwrites the earlier value, so the last recorded type is the one read back.
        if (!context.UserData.TryGetValue(RefFileOriginalStorageTypeName, out object contentStorageTypes))
        {
            context.UserData.Add(
                RefFileOriginalStorageTypeName,
                new Dictionary<IRefFile, FileContentStorageType>
                {
                    { refFile, storageType }
                });
        }
        else
        {
            var types = (Dictionary<IRefFile, FileContentStorageType>)contentStorageTypes;

            if (types.ContainsKey(refFile))
            {
                types[refFile] = storageType;
            }
            else
            {
                types.Add(refFile, storageType);
            }
        }
    }

    /// <summary>
    /// Получить сохраненное значение предыдущего физического расположения блоба.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="refFile">Файл хранилища.</param>
    public static FileContentStorageType? RefFileOriginalStorageType(
        this IMiddlewareContext context, IRefFile refFile)
    {
        // Returns null rather than an enum value when nothing was recorded for the file, so
        // callers can tell "nothing recorded" apart from any real storage type.
        if (!context.UserData.TryGetValue(RefFileOriginalStorageTypeName, out object contentStorageTypes))
        {
            return null;
        }

        if (!((Dictionary<IRefFile, FileContentStorageType>)contentStorageTypes).TryGetValue(
                refFile, out var storageType))
        {
            return null;
        }

        return storageType;
    }

    /// <summary>
    /// Получить коллекцию прав доступа файла хранилища, установленных отдельно запросом к БД. У
    /// ДЕЛО.Платформы нет UDF для совместного получения прав доступа с самим файлом.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="refFile">Файл хранилища.</param>
    public static IEnumerable<IRefFileAccess> GetRefFileAccesses(
        this IMiddlewareContext context, IRefFile refFile)
    {
        // Both a missing dictionary and a missing file give an empty sequence, so callers can
        // enumerate without checks. Only a null passed to SetRefFileAccesses comes back as null.
        if (!context.UserData.TryGetValue(RefFileAccessesName, out object refFileAccessesObj))
        {
            return Enumerable.Empty<IRefFileAccess>();
        }

        var refFileAccesses =
            (Dictionary<IRefFile, IEnumerable<IRefFileAccess>>)refFileAccessesObj;

        if (!refFileAccesses.TryGetValue(refFile, out var refFileAccess))
        {
            return Enumerable.Empty<IRefFileAccess>();
        }

        return refFileAccess;
    }

    /// <summary>
    /// Сохраняет коллекцию прав доступа файла хранилища, установленных отдельно запросом к БД. У
    /// ДЕЛО.Платформы нет UDF для совместного получения прав доступа с самим файлом.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="refFile">Файл хранилища.</param>
    /// <param name="accesses">Коллекция прав доступа.</param>
    public static void SetRefFileAccesses(
        this IMiddlewareContext context, IRefFile refFile, IEnumerable<IRefFileAccess> accesses)
    {
        // The first call creates the per-request dictionary. Later calls replace the list for a
        // file already present instead of merging with it.
        if (!context.UserData.TryGetValue(RefFileAccessesName, out object refFileAccessesObj))
        {
            var refFileAccesses = new Dictionary<IRefFile, IEnumerable<IRefFileAccess>>
            {
                { refFile, accesses }
            };

            context.UserData[RefFileAccessesName] = refFileAccesses;
        }
        else
        {
            var refFileAccesses =
                (Dictionary<IRefFile, IEnumerable<IRefFileAccess>>)refFileAccessesObj;

            if (refFileAccesses.ContainsKey(refFile))
            {
                refFileAccesses[refFile] = accesses;
            }
            else
            {
                refFileAccesses.Add(refFile, accesses);
            }
        }
    }

    /// <summary>
    /// Получает коллекцию Id сущностей, уже загруженных в рамках запроса "сверху вниз" в
    /// GraphQL-запросе.
    /// </summary>
    public static HashSet<long> GetVisitedList(this IMiddlewareContext context)
    {
        // Returns null rather than an empty set when no list was stored. The set returned is the
        // stored instance, so adding ids to it changes what later readers in the request see.
        if (!context.UserData.TryGetValue(VISITED_LIST_CACHE, out object obj))
        {
            return null;
        }

        return (HashSet<long>)obj;
    }

    /// <summary>
    /// Сохраняет коллекцию Id сущностей, уже загруженных в рамках запроса "сверху вниз" в
    /// GraphQL-запросе.
    /// </summary>
    public static void SetVisitedList(this IMiddlewareContext context, HashSet<long> visited)
    {
        // Replaces any earlier list for the request. Passing null makes GetVisitedList return null
        // again.
        context.UserData[VISITED_LIST_CACHE] = visited;
    }

    /// <summary>
    /// Получает состояние сущности, сохраненное ранее (Метод не предназначен для использования
    /// разработчиком. Эту роль выполняет
    /// <see cref="IDbContext"/> Entry(entity).
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="entity">Сущность для сохранения состояния.</param>
    public static EntityState GetEntityState(
        this IMiddlewareContext context, IKeyedEntity entity)
    {
        // The live tracker state is read first and returned unless a state was saved for this
        // entity, in which case the saved state wins. For example, if SetEntityState recorded
        // Added and the tracker later reports Unchanged, this still returns Added.
        var state = context.Db.Entry(entity).State;

        if (!context.UserData.TryGetValue(EntityStateName, out object statesObj))
        {
            return state;
        }

        if (!((Dictionary<IKeyedEntity, EntityState>)statesObj).TryGetValue(entity, out var sState))
        {
            return state;
        }

        return sState;
    }

    /// <summary>
    /// Сохраняет состояние сущности (Метод не предназначен для использования разработчиком. Эту
    /// роль выполняет <see cref="IDbContext"/> Entry(entity).
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="entity">Сущность для сохранения состояния.</param>
    public static void SetEntityState(this IMiddlewareContext context, IKeyedEntity entity)
    {
        // Captures the tracker state at the moment of the call. If the entity is already present,
        // TryAdd fails and the indexer replaces the earlier snapshot, so the latest call wins.
        var state = context.Db.Entry(entity).State;

        if (!context.UserData.TryGetValue(EntityStateName, out object statesObj))
        {
            var states = new Dictionary<IKeyedEntity, EntityState> { { entity, state } };
            context.UserData[EntityStateName] = states;
        }
        else
        {
            var states = (Dictionary<IKeyedEntity, EntityState>)statesObj;

            if (!states.TryAdd(entity, state))
            {
                states[entity] = state;
            }
        }
    }

    /// <summary>
    /// Запоминает, что колонка является временной. Используется в расширениях к ДЕЛО.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="entity">Объект временной сущности.</param>
    /// <param name="columnPk">Наименование колонки.</param>
    internal static void RememberTemporaryColumn(
        this IMiddlewareContext context, IKeyedEntity entity, string columnPk)
    {
        // Uses Dictionary.Add, so remembering a column for an entity that is already present
        // throws ArgumentException. Each entity maps to exactly one column name.
        if (!context.UserData.TryGetValue(TemporaryColumnName, out object temporaryMapsObj))
        {
            var temporaryMaps = new Dictionary<IKeyedEntity, string> { { entity, columnPk } };
            context.UserData[TemporaryColumnName] = temporaryMaps;
        }
        else
        {
            var temporaryMaps = (Dictionary<IKeyedEntity, string>)temporaryMapsObj;
            temporaryMaps.Add(entity, columnPk);
        }
    }

    /// <summary>
    /// Устанавливает признак IsTemporary для запомненной временной колонки сущности.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="entity">Объект временной сущности.</param>
    /// <param name="db">Подключение к базе данных.</param>
    internal static void SetTemporaryColumn(
        this IMiddlewareContext context, IKeyedEntity entity, IDataContext db) =>
        SetTemporaryColumn(context, entity, db, true);

    /// <summary>
    /// Снимает признак IsTemporary для запомненной временной колонки сущности.
    /// </summary>
    /// <param name="context"><see cref="IMiddlewareContext"/>.</param>
    /// <param name="entity">Объект временной сущности.</param>
    /// <param name="db">Подключение к базе данных.</param>
    internal static void ClearTemporaryColumn(
        this IMiddlewareContext context, IKeyedEntity entity, IDataContext db) =>
        SetTemporaryColumn(context, entity, db, false);

    private static void SetTemporaryColumn(
        this IMiddlewareContext context, IKeyedEntity entity, IDataContext db, bool isTemporary)
    {
        // Does nothing unless RememberTemporaryColumn was called for this entity earlier in the
        // request, so it must follow that call to have any effect.
        if (!context.UserData.TryGetValue(TemporaryColumnName, out object temporaryMapsObj))
        {
            return;
        }

        var temporaryMaps = (Dictionary<IKeyedEntity, string>)temporaryMapsObj;

        if (!temporaryMaps.TryGetValue(entity, out var columnPk))
        {
            return;
        }

        // Sets the EF Core IsTemporary flag on the remembered property of the entry in the db that
        // was passed in, not in context.Db.
        db.Entry(entity).Property(columnPk).IsTemporary = isTemporary;
    }

    /// <summary>
    /// Контекст запроса содержит сведения о том, что запись нужно выполнить в режиме
    /// "Регистрации".
    /// </summary>
    /// <param name="context">Контекст GraphQL-запроса.</param>
    public static bool IsRcSaveModeRegistr(this IMiddlewareContext context)
    {
        // Returns false when no CustomArgumentRcSaveMode (key "rcSaveMode") was added; otherwise
        // the stored argument decides.
        return
            context.TryGetValue<CustomArgumentRcSaveMode>(out var mode)
            && mode.IsRcSaveModeRegistr();
    }

    /// <summary>
    /// Контекст запроса содержит сведения о том, что запись нужно выполнить в режиме
    /// "Редактирования".
    /// </summary>
    /// <param name="context">Контекст GraphQL-запроса.</param>
    public static bool IsRcSaveModeReestr(this IMiddlewareContext context)
    {
        // Uses the same lookup as IsRcSaveModeRegistr, so both return false when no save-mode
        // argument is present.
        return
            context.TryGetValue<CustomArgumentRcSaveMode>(out var mode)
            && mode.IsRcSaveModeReestr();
    }

    /// <summary>
    /// Устанавливает контекст запроса идентификатор типа файла ДЕЛО.Платформы.
    /// </summary>
    /// <param name="context">Контекст выполняемого запроса.</param>
    /// <param name="refFileType">Индификатор типа файла ДЕЛО.Платформы.</param>
    public static void SetRefFileTypeArgument(this IMiddlewareContext context, long refFileType)
    {
        // Replacing the previous value keeps one file type id per request. The long is stored
        // boxed, and GetRefFileTypeArgument unboxes it.
        if (context.UserData.ContainsKey(MiddlewareContextExtensions.RefFileRefFileTypeUserDataKey))
        {
            context.UserData.Remove(MiddlewareContextExtensions.RefFileRefFileTypeUserDataKey);
        }

        context.UserData.Add(MiddlewareContextExtensions.RefFileRefFileTypeUserDataKey, refFileType);
    }

    /// <summary>
    /// Устанавливает контекст запроса теоретическое имя типа файла ДЕЛО.Платформы.
    /// </summary>
    /// <param name="context">Контекст выполняемого запроса.</param>
    /// <param name="refFileTypeName">Теоретическое имя типа файла ДЕЛО.Платформы.</param>
    public static void SetRefFileTypeNameArgument(this IMiddlewareContext context, string refFileTypeName)
    {
        // Works like SetRefFileTypeArgument but under the name key. Setting a name does not clear
        // an id stored earlier, and that id still wins on read.
        if (context.UserData.ContainsKey(MiddlewareContextExtensions.RefFileRefFileTypeNameUserDataKey))
        {
            context.UserData.Remove(MiddlewareContextExtensions.RefFileRefFileTypeNameUserDataKey);
        }

        context.UserData.Add(MiddlewareContextExtensions.RefFileRefFileTypeNameUserDataKey, refFileTypeName);
    }

    /// <summary>
    /// Функция получения идентификатор типа файла ДЕЛО.Платформы из контекста запроса: Из
    /// типизированного ключа. Из теоретического имени. Если оба ключа не найдены, возвращается 0.
    /// </summary>
    /// <param name="context">Контекст выполняемого запроса.</param>
    /// <param name="map">Словарь типов файлов. Словарь предварительно заполнен запросом к базе.</param>
    /// <returns>Возвращает идентификатор типа файла.</returns>
    public static long GetRefFileTypeArgument(this IMiddlewareContext context, RefFileTypeMap map)
    {
        // The id key is checked first, so it wins over a stored name. With id 7 and name "x" both
        // set, the result is 7. With only "x" and a map holding "x" as 12, the result is 12. A
        // name missing from the map throws, and neither key gives 0.
        if (context.UserData.TryGetValue(
                MiddlewareContextExtensions.RefFileRefFileTypeUserDataKey, out object findObj))
        {
            return (long)findObj;
        }

        if (context.UserData.TryGetValue(
                MiddlewareContextExtensions.RefFileRefFileTypeNameUserDataKey, out object refFileTypeName))
        {
            if (!map.Map.TryGetValue((string)refFileTypeName, out long refFileType))
            {
                throw new InvalidOperationException(
                    $"The value {refFileTypeName} not found in RefFileTypeMap.");
            }

            return refFileType;
        }

        return 0;
    }

    /// <summary>
    /// Marks a nested save as the one in which a card's logic deletes, returns or registers the
    /// card's projects: the project logics take it as their inner deletion and return, and as a
    /// registration from the project whose checks the card's logic has made (so the stage's check
    /// of the signatures lets a project below stage 5 through, as the card's check let it). The
    /// project's logic passes it on to the save in which it deletes the links of a project so
    /// registered, which the project's stage 9 would refuse otherwise.
    /// </summary>
    public static void SetPrjsDeletingMode(this IMiddlewareContext context)
    {
        // Each argument gets its own type-derived key, so all five are present together. Calling
        // this again replaces them with new instances.
        context.AddArgument(new CustomArgumentDeletePrjRcInner());
        context.AddArgument(new CustomArgumentReturnPrjRcInner());
        context.AddArgument(new CustomArgumentRegisterDocFromPrj());
        context.AddArgument(new CustomArgumentRegisterDocFromPrjWithNoCheck());
        context.AddArgument(new CustomArgumentRegisterDocFromPrjInternal());
    }

    /// <summary>
    /// Marks a nested save as the one that creates a card's extra attribute values.
    /// </summary>
    public static void SetArCabWithSaveContextMode(this IMiddlewareContext context)
        => context.AddArgument(new CustomArgumentSaveContextMode { Mode = CustomArgumentSaveContextMode.ArCab });

    /// <summary>
    /// Marks a nested save as the one that adds the default rows of a new card.
    /// </summary>
    public static void SetQueueNumsWithSaveContextMode(this IMiddlewareContext context)
        => context.AddArgument(new CustomArgumentSaveContextMode { Mode = CustomArgumentSaveContextMode.QueueNums });

    /// <summary>
    /// The purpose of a nested save, or null for a save of the client.
    /// </summary>
    public static string GetSaveContextMode(this IMiddlewareContext context)
        => context.TryGetValue<CustomArgumentSaveContextMode>(out var mode) ? mode.Mode : null;
}

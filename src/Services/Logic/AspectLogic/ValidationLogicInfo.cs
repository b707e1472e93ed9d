using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

/// <summary>
/// информация для валидации
/// </summary>
public sealed class ValidationLogicInfo
{
    /// <param name="isnLclassif">ISN_LCLASSIF отвечающий за сущность</param>
    /// <param name="query">метод для получения запроса к сущности</param>
    /// <param name="columnsRequired">поля проверяемые на заполненность</param>
    /// <param name="columnsCheckUniq">поля проверяемые на уникальность при их заполнении (регистрозависимый поиск)</param>
    /// <param name="checkDeleted">проверять ли удаление</param>
    /// <param name="checkProtected">проверять ли защищенность документа</param>
    /// <param name="checkIsNode">проверять ли что корень является корнем узла</param>
    /// <param name="additionalFlagsForCheck">дополнительные условия флаг=1, при которых нужно выполнять дополнительные проверки</param>
    /// <param name="columnsIsBool">Перечисление полей типа Flag (не null; "0"; "1")</param>
    public ValidationLogicInfo(
        string isnLclassif,
        Func<IDataContext, IQueryable<IKeyedEntity>> query,
        List<string> columnsRequired,
        List<string> columnsCheckUniq,
        bool checkDeleted,
        bool checkProtected,
        bool checkIsNode,
        List<string> additionalFlagsForCheck,
        bool columnsIsBool = false)
    {
        // Every value is kept as passed, with no null or empty checks, and lists are stored by
        // reference, so later changes to a caller's list show through here.
        IsnLclassif = isnLclassif;
        // Query is a factory taking the data context, so each validation builds a fresh query
        // against whichever context it is given.
        Query = query;
        ColumnsRequired = columnsRequired;
        ColumnsCheckUniq = columnsCheckUniq;
        CheckDeleted = checkDeleted;
        CheckProtected = checkProtected;
        // The two constructors' parameter docs disagree on whether CheckIsNode means the root is
        // or is not a node root; the assignment itself gives no sign, so the consuming code
        // decides.
        CheckIsNode = checkIsNode;
        AdditionalFlagsForCheck = additionalFlagsForCheck;
        // ColumnsIsBool is a single flag, not a list of fields; it defaults to false when the
        // argument is omitted.
        ColumnsIsBool = columnsIsBool;
    }

    /// <param name="isnLclassif">ISN_LCLASSIF отвечающий за сущность</param>
    /// <param name="query">метод для получения запроса к сущности</param>
    /// <param name="columnsRequired">поля проверяемые на заполненность</param>
    /// <param name="columnsCheckUniq">поля проверяемые на уникальность при их заполнении (регистрозависимый поиск)</param>
    /// <param name="columnsCheckUniqCaseInsensitive">поля проверяемые на уникальность при их заполнении (регистронезависимый поиск)</param>
    /// <param name="checkDeleted">проверять ли удаление</param>
    /// <param name="checkProtected">проверять ли защищенность документа</param>
    /// <param name="checkIsNode">проверять ли что корень является не корнем узла</param>
    /// <param name="additionalFlagsForCheck">дополнительные условия флаг=1, при которых нужно выполнять дополнительные проверки</param>
    public ValidationLogicInfo(
        string isnLclassif,
        Func<IDataContext, IQueryable<IKeyedEntity>> query,
        List<string> columnsRequired,
        List<string> columnsCheckUniq,
        List<string> columnsCheckUniqCaseInsensitive,
        bool checkDeleted,
        bool checkProtected,
        bool checkIsNode,
        List<string> additionalFlagsForCheck,
        bool columnsIsBool = false) : this(isnLclassif, query, columnsRequired, columnsCheckUniq, checkDeleted, checkProtected, checkIsNode, additionalFlagsForCheck, columnsIsBool)
    {
        // This overload chains to the main constructor first, so all shared fields are set there;
        // without this overload the case-insensitive list stays null rather than empty.
        ColumnsCheckUniqCaseInsensitive = columnsCheckUniqCaseInsensitive;
    }

    /// <summary>
    /// ISN_LCLASSIF отвечающий за сущность
    /// </summary>
    public string IsnLclassif { get; }

    /// <summary>
    /// метод для получения запроса к сущности
    /// </summary>
    public Func<IDataContext, IQueryable<IKeyedEntity>> Query { get; }

    /// <summary>
    /// поля проверяемые на заполненность
    /// </summary>
    public List<string> ColumnsRequired { get; }

    /// <summary>
    /// поля проверяемые на уникальность при их заполнении (регистрозависимый поиск)
    /// </summary>
    public List<string> ColumnsCheckUniq { get; }

    /// <summary>
    /// поля проверяемые на уникальность при их заполнении (регистронезависимый поиск)
    /// </summary>
    public List<string> ColumnsCheckUniqCaseInsensitive { get; }

    /// <summary>
    /// проверять ли удаление
    /// </summary>
    public bool CheckDeleted { get; }

    /// <summary>
    /// проверять ли защищенность документа
    /// </summary>
    public bool CheckProtected { get; }

    /// <summary>
    /// проверять ли что корень является не корнем узла
    /// </summary>
    public bool CheckIsNode { get; }

    /// <summary>
    /// дополнительные условия флаг=1, при которых нужно выполнять дополнительные проверки
    /// </summary>
    public List<string> AdditionalFlagsForCheck { get; }

    /// <summary>
    /// Перечисление полей типа Flag
    /// </summary>
    public bool ColumnsIsBool { get; }
}

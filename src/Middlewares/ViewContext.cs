namespace Briraria.Delo.Platform.Storage.Middlewares;

/// <summary>
/// Контекст просмотра, т.е. то, что помогает определить когда мы просматриваем карточку определенного вида
/// </summary>
public class ViewContext
{
    /// <summary>
    /// Key under which this context is stored among per-request items.
    /// </summary>
    public const string HttpItemId = "Briraria.Delo.Platform.Storage.Middlewares.DeloContextAdditionalInfo";

    #region ключи фильтров отбора для обращения к БД

    /// <summary>
    /// Mode identifiers compared with VcMode; those ending in "." or ":" look like prefixes
    /// followed by further data.
    /// </summary>
    public const string VC_REGPRJ = "RegPrj"; //выбор регистрационного проекта (по умолчанию)
    public const string VC_FROMRC = "FromRc."; //ввод на основе карточки
    public const string VC_ACORD = "acord:"; //карточка АСУД
    public const string VC_REPEAT = "repeat:"; //автоматический повтор на основе шаблона

    public const string VC_SND = "snd."; // для подменю Заполнить - по отправлению
    public const string VC_OPISDEL = "opisdel."; //для подменю Заполнить - по описи дел
    public const string VC_OPISDELNOM = "opisdelnom."; //для подменю Заполнить - по описи дел, нумеруемой в пределах номенклатурного дела

    public const string VC_REGTODAY = "regtoday"; //для подменю Заполнить - регистрировать сегодняшним числом
    /// <summary>
    /// This value is not followed by a dot or colon, unlike the fill-by prefixes above.
    /// </summary>
    public const string VC_REG_FROM_EMAIL = "reg_from_email"; //для подменю Заполнить - регистрировать 
    #endregion ключи фильтров отбора для обращения к БД

    /// <summary>
    /// Идентификатор текущего режима редактирования
    /// </summary>
    public string VcMode { get; set; } = string.Empty;

    /// <summary>
    /// Hierarchy code of the current card, null when none is set.
    /// </summary>
    public string? CurrentCardDue { get; set; }

    /// <summary>
    /// В случае документов содержит ISN_document, при карточке отношений ISN_assoc_card и т.д.
    /// </summary>
    public long CurrentCabIsn { get; set; }
}

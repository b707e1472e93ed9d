using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Класс-аргумент для функции [BUILD_DOCRC] 
    /// </summary>
    public class BuildDocRcArgs
    {
        /// <summary>
        /// Кодовое слово группы документов, для которого выполняется создание.
        /// </summary>
        public string DueDocgroup { get; set; }

        /// <summary>
        /// Дата документа
        /// </summary>
        public DateTime DocDate { get; set; }
        /// <summary>
        /// Признак необходимости запуска регистрации для КП, созданной по проекту.
        /// </summary>
        public bool? RegRcFromPrj { get; set; }

        /// <summary>
        /// Ссылка на документ, на основании которого создается карточка регистрации.
        /// </summary>
        public long? IsnResolution { get; set; }

        /// <summary>
        /// Признак необходимости формирования связи по адресатам между созданными документами из журнала и исполнениями документа с использованием адресатов.
        /// </summary>
        public long? IsnCllink { get; set; }

        /// <summary>
        /// Групповая ссылка (документ, на основании которого создается карточка регистрации, или подготовившая исполнение[задано только одно из параметров IsnResolution или IsnLinkDoc]).
        /// </summary>
        public long? IsnLinkDoc { get; set; }

        /// <summary>
        /// Групповая ссылка, указывающая на карточку Проекта для заполнения связи по адресатам регистрируемого документа (используется, когда регистрация выполняется по карточке Проекта).
        /// </summary>
        public long? IsnLinkPrj { get; set; }

        /// <summary>
        /// Параметры для функции копирования данных из карточек Проекта в КП(COPY_PRJPARMS).
        /// </summary>
        public string PrjCopyParms { get; set; }

        /// <summary>
        /// Параметры для функции выполнения функции в карточке Проекта по завершении действия(EXEC_PRJPARMS).
        /// </summary>
        public string PrjExecParms { get; set; }

        /// <summary>
        /// Событие наступает "незаметно" для связи тех же адресатов с другими документами(в том числе с группой «Рассылаемый»).0 – обычное создание карточки регистрации;1 – бесследное событие.
        /// </summary>
        public long? Transparent { get; set; }

        /// <summary>
        /// Событие наступает "незаметно" для подготовившего карточки. 0,1.
        /// </summary>
        public long? TransparentPare { get; set; }

        /// <summary>
        /// Кодовое слово шаблона создаваемой карточки(по умолчанию используется значение *OPTION).
        /// </summary>
        public string CopyShablon { get; set; }

        /// <summary>
        /// Признак необходимости включать в формирование карточек регистрации связи по удаленным адресатам(0 – не включать; 1 – включить).
        /// </summary>
        public long? TakeDeleted { get; set; }

        /// <summary>
        /// Доставка в соответствии с которой производятся исполнения(браузинг таблицы БД ISP_ST).
        /// </summary>
        public string PreviousDelivery { get; set; }

        /// <summary>
        /// Признак необходимости автоматической регистрации документа(по умолчанию равно 0).
        /// </summary>
        public long? autoreg { get; set; }

        /// <summary>
        /// Признак необходимости ответа без черновика КП(только для группы «Обращ-ответ») 0,1.
        /// </summary>
        public bool? WithoutTempRc { get; set; }


        /// <summary>
        /// Free-form extra parameters, keyed by string with untyped object values, so whoever reads
        /// them must cast each value. There is no initializer, so this stays null unless the caller
        /// assigns it. The default Dictionary comparer is case-sensitive, so key spelling must
        /// match exactly.
        /// </summary>
        public Dictionary<string, object> Extparms { get; set; }
    }
}

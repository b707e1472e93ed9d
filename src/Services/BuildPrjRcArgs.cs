using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Класс-аргумент для функции [BUILD_PRJRC]
    /// </summary>
    public class BuildPrjRcArgs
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
        /// если не 0 следует сразу зарегистрировать КП и передать данные в ИС.
        /// </summary>
        public bool? RegPrjFromRc { get; set; }

        /// <summary>
        /// Ссылка на основание
        /// </summary>
        public long? IsnResolution { get; set; }

        /// <summary>
        /// следует ли формировать связь "Подписант-Исполнитель" между созданными документами из журнала и исполнениями основания с использованием этих адресатов(значения 1 или 0, по умолчанию 0);
        /// </summary>
        public long? IsnCllink { get; set; }

        /// <summary>
        /// Групповая ссылка, задаётся основание или связанное исполнение
        /// </summary>
        public long? IsnLinkDoc { get; set; }

        /// <summary>
        /// если не 0 следует сразу зарегистрировать карточку Проекта и передать данные в ИС связанные с ИСП_ДЕЛ.
        /// </summary>
        public bool? RegPrjFromPrjRc { get; set; }

        /// <summary>
        /// Групповая ссылка на основание
        /// </summary>
        public long? IsnLinkPrj { get; set; }

        /// <summary>
        /// Событие наступает "незаметно" для связей по адресатам созданных карточек регистрации: 0 – обычное создание карточки применения; 1 – бесследное событие
        /// </summary>
        public long? Transparent { get; set; }

        /// <summary>
        /// Событие наступает "незаметно" для подписанта карточки регистрации(для тех же адресатов): 0 – обычное создание карточки перемещения; 1 – бесследное событие.
        /// </summary>
        public long? TransparentPare { get; set; }

        /// <summary>
        /// Код шаблона создания проекта.
        /// </summary>
        public string CopyShablon { get; set; }

        /// <summary>
        /// Признак необходимости включать в формирование карточек регистрации связи по удаленным адресатам(0 – не включать; 1 – включить).
        /// </summary>
        public long? TakeDeleted { get; set; }

        /// <summary>
        /// Основание нового документа(браузинг таблицы БД DOCUMENT)
        /// </summary>
        public long? IsnDosDoc { get; set; }

        /// <summary>
        /// Признак необходимости ответа без черновика КП(только для группы «Обращ-ответ»).
        /// </summary>
        public bool? WithoutTempRc { get; set; }

        /// <summary>
        /// Признак необходимости выполнения главных функций журнала для связанных с документом исполнений.
        /// </summary>
        public bool WithoutMainExec { get; set; }

        /// <summary>
        /// Free-form extra parameters, keyed by string with untyped object values, so each value
        /// must be cast when read. With no initializer, this is null unless set. Keys are matched
        /// case-sensitively by the default comparer. WithoutMainExec, unlike the other flags here,
        /// is a non-nullable bool, so leaving it unset means false.
        /// </summary>
        public Dictionary<string, object> Extparms { get; set; }
    }
}

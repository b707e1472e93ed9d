using System;
using System.IO;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    /// <summary>
    /// Содержит информацию для записи протоколирования
    /// </summary>
    public class ProtWriteDesc
    {
        /// <summary>
        /// Протоколируемый тип
        /// </summary>
        public string TableId { get; set; }
        /// <summary>
        /// Тип операции
        /// </summary>
        public string OperId { get; set; }
        /// <summary>
        /// Подтип операции
        /// </summary>
        public string SuboperId { get; set; }
        /// <summary>
        /// Информация о записываемом объекте, например имя Номенклатурного дела
        /// В зависимости от значения Guid для локализации сообщений протокола SystemProt и ExtProt берется из
        /// различных локализаций.
        /// </summary>
        public string OperDescribe { get; set; }
        /// <summary>
        /// Ссылка на Isn нужной таблицы (рег. карточки, номенклатурного дела и пр.).
        /// </summary>
        public long? RefIsn { get; set; }
        /// <summary>
        /// Ссылка на вызов определения Isn нужной таблицы (рег. карточки, номенклатурного дела и пр.), 
        /// если её нельзя передать через RefIsn, например, при запросах с пакетом (BatchInsert).
        /// </summary>
        public Func<long?> GetRefIsn { get; set; }
        /// <summary>
        /// Комментарий к операции
        /// </summary>
        public string OperComment { get; set; }

        /// <summary>
        /// Attached protocol data; when set, FlushAsync stores it as a separate protocol data row
        /// and links it to this entry.
        /// </summary>
        public Stream ProtInfoStream { get; set; }
        /// <summary>
        /// Курьер (отправитель)
        /// </summary>
        public long? IsnChannel { get; set; }

        /// <summary>
        /// A null comment is stored as null, because FlushAsync maps null and empty comments to
        /// null.
        /// </summary>
        public ProtWriteDesc(string tableId,
            string operId,
            string suboperId,
            string operDescribe,
            long? refIsn = null,
            Func<long?> getRefIsn = null,
            string operComment = "",
            Stream protInfoStream = null,
            long? isnChannel = null)
        {
            TableId = tableId;
            OperId = operId;
            SuboperId = suboperId;
            OperDescribe = operDescribe;
            RefIsn = refIsn;
            GetRefIsn = getRefIsn;
            OperComment = operComment;
            ProtInfoStream = protInfoStream;
            IsnChannel = isnChannel;
        }
    }
}

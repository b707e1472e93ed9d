/*
 * Buffers protocol entries per entity while an operation runs and writes them as protocol records
 * in one batch just before changes are saved. Callers add entries with Write and may read them
 * back with TryGetProt; FlushAsync then stores any attached info streams first, links them to the
 * new records, saves and empties the buffer. Setting FreezeProtFlush makes FlushAsync return
 * without writing, so entries accumulate until a later flush with the flag cleared.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    /// <summary>
    /// Класс-промежуточный между сервисом и IProt
    /// </summary>
    public class ProtWrite
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        /// <summary>
        /// Pending entries grouped by entity; the lookup relies on the entity's own equality, and
        /// each list keeps its entries in call order.
        /// </summary>
        private readonly Dictionary<IKeyedEntity, List<ProtWriteDesc>> _protocols = new Dictionary<IKeyedEntity, List<ProtWriteDesc>>();

        public ProtWrite(IServiceProvider serviceProvider,
            IDataContext dataContext,
            DataContextHelperService dataContextHelper)
        {
            _serviceProvider = serviceProvider;
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
        }

        /// <summary>
        /// Заморозка протоколирования до окончания выполнения блока SAVE INCLUDE. 
        /// Данному методу выделен блок IF в главном цикле операции. 
        /// Пример использования: карточки проектов, роли (когда копируются в других карточках)
        /// </summary>
        public bool FreezeProtFlush { get; set; }

        /// <summary>
        /// Lets callers inspect entries already queued for an entity before they are flushed;
        /// returns false when nothing was written for it.
        /// </summary>
        public bool TryGetProt(IKeyedEntity entity, out List<ProtWriteDesc> list)
        {
            return _protocols.TryGetValue(entity, out list);
        }

        /// <summary>
        /// Appends to the entity's existing list, or starts a list sized for one entry on first
        /// use; nothing reaches the database here.
        /// </summary>
        public void Write(IKeyedEntity entity,
            string tableId,
            string operId,
            string suboperId,
            string operDescribe,
            long? refIsn = null,
            Func<long?> getRefIsn = null,
            string operComment = "",
            Stream protInfoStream = null,
            long? isnChannel = null)
        {
            // Чтобы обойти отсутствие у IKeyedEntity свойства Isn
            if (_protocols.TryGetValue(entity, out List<ProtWriteDesc> list))
            {
                list.Add(new ProtWriteDesc(tableId, operId, suboperId, operDescribe, refIsn, getRefIsn, operComment, protInfoStream, isnChannel));
            }
            else
            {
                _protocols.Add(entity, new List<ProtWriteDesc>(1) { new ProtWriteDesc(tableId, operId, suboperId, operDescribe, refIsn, getRefIsn, operComment, protInfoStream, isnChannel) });
            }
        }

        /// <summary>
        /// Column length cached in a static field, so it is shared by every ProtWrite instance and
        /// looked up from the model only while it is still zero.
        /// </summary>
        private static long _operCommentLength;

        /// <summary>
        /// Обреза поле Описание, если оно переполняет столбец в БД
        /// </summary>
        private static string SliceOperCommentLength(DbModel dbModel, string operComment)
        {
            // Null and empty comments both come back as null.
            if (string.IsNullOrEmpty(operComment))
                return null;

            if (_operCommentLength == 0)
            {
                // Получить длину столбца по модели
                _operCommentLength = dbModel.GetColumnLengthByTypeAndColumnName(typeof(IProt), nameof(IProt.OperComment));
            }
            // Изменяем длину комментария по длине столбца
            if (!string.IsNullOrEmpty(operComment) && operComment.Length > _operCommentLength)
            {
                // For example, with a column length of 250 a 300-character comment keeps its first
                // 250 characters, while a 100-character one is returned unchanged.
                operComment = operComment.Substring(0, Convert.ToInt32(_operCommentLength));
            }

            return operComment;
        }

        /// <summary>
        /// Метод вызывается непосредственно перед сохранением изменений
        /// </summary>
        /// <param name="context">Контекст операции</param>
        public async Task FlushAsync(IMiddlewareContext context)
        {
            // While frozen, queued entries stay in the buffer for a later flush.
            if (FreezeProtFlush)
                return;

            if (_protocols.Count == 0)
                return;

            var deloContext = context.GetDeloContext();

            // A separate mutation context is used for the protocol saves, with no user data and no
            // extended-protocol operation type.
            var saveContext = MiddlewareHelper.CreateMutationContext(_dataContext,
                deloContext.User,
                false,
                deloContext.ViewContext,
                userData: null,
                extProtOperationType: ExtProtOperationType.None,
                context.CancellationToken);

            // The database model is fetched once per flush and used to size the comment column.
            var dbModel = await _dataContextHelper.GetDbModelAsync(context.CancellationToken);
            var protInfos = new Dictionary<ProtWriteDesc, IProtInfo>();
            foreach (var protWriteDescs in _protocols.Values)
            {
                foreach (var protWriteDesc in protWriteDescs)
                {
                    // Only entries carrying a stream get a protocol-info record; the map remembers
                    // which record belongs to which entry.
                    if (protWriteDesc.ProtInfoStream != null)
                    {
                        var protInfo = _dataContext.CreateProtInfo();
                        protInfo.IsnChannel =  protWriteDesc.IsnChannel;
                        protInfo.FakeInfo = string.Empty;   // Затычка, чтобы IN-запрос поиска при записи в промежуточную таблицу сразу разрешал сущность IProtInfo

                        protInfo.Info.SetSource(protWriteDesc.ProtInfoStream, saveContext);
                        _dataContext.SetAddedState(protInfo);

                        protInfos.Add(protWriteDesc, protInfo);
                    }
                }
            }
            if (protInfos.Count > 0)
            {
                // Info records are saved before the protocol records are built, so their
                // IsnProtInfo values can be copied onto the records that reference them.
                await _dataContext.SaveChangesAsync(_serviceProvider, saveContext);

                // создаём новый, так как двойной Save даст двоить служебный свойствам, например DataContext
                saveContext = MiddlewareHelper.CreateMutationContext(_dataContext,
                    deloContext.User,
                    false,
                    deloContext.ViewContext,
                    userData: null,
                    extProtOperationType: ExtProtOperationType.None,
                    context.CancellationToken);
            }

            // Собираем протоколирование
            foreach (var protWriteDescs in _protocols.Values)
            {
                foreach (var protWriteDesc in protWriteDescs)
                {
                    // создаем запись протокола 
                    var protWrite = _dataContext.CreateProtWrite();
                    protWrite.Id = Guid.NewGuid();

                    protWrite.TableId = protWriteDesc.TableId;
                    protWrite.OperId = protWriteDesc.OperId;
                    protWrite.SuboperId = protWriteDesc.SuboperId;
                    protWrite.OperDescribe = protWriteDesc.OperDescribe;
                    // An explicit RefIsn wins; otherwise the deferred GetRefIsn is called now, at
                    // flush time, and with neither the reference stays null.
                    protWrite.RefIsn = protWriteDesc.RefIsn ?? protWriteDesc.GetRefIsn?.Invoke();
                    protWrite.UserIsn = deloContext.User.UserId;
                    protWrite.OperComment = SliceOperCommentLength(dbModel, protWriteDesc.OperComment);

                    if (protInfos.TryGetValue(protWriteDesc, out var protInfo))
                    {
                        protWrite.IsnProtInfo = protInfo.IsnProtInfo;
                    }

                    _dataContext.SetAddedState(protWrite);   // обязательно
                }
            }

            // The buffer is emptied before the final save, so these entries are not written again
            // by a later flush even if that save throws.
            _protocols.Clear();

            await _dataContext.SaveChangesAsync(_serviceProvider, saveContext);
        }
    }
}

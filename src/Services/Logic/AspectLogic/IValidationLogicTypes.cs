using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    /// <summary>
    /// The three maps are independent, so a type may appear in AdditionalCheckSupportedTypes or
    /// ClassifJoinSupportedTypes without an entry in SupportedTypes. ClassifJoinSupportedTypes
    /// loaders take a long key and, as their remark states, return null when the linked record is
    /// not found or not readable, so callers must handle null before validating.
    /// </summary>
    public interface IValidationLogicTypes
    {
        /// <summary>Список поддерживаемых типов</summary>
        /// <remarks>
        /// Key                    : Type         - Тип контролируемой сущности
        /// Value.DbPkSource       : IDbPkSource? - Определяет возможные варианты первичных ключей, 
        ///                                 перечисляет классы, из которых требуется первичный ключ, если null, то по первичному ключу 
        ///                                 не проверяется
        /// Value.VerificationFunc : Task<string?> Func<IMiddlewareContext, CorrectingEntity, string?, Task<string?>> - Метод выполняющий дополнительную проверку, принимает: технический контекст
        ///                                 контроллируемую сущность(CorrectingEntity) и значение первичного ключа(string?) если перечислены все значения первичного ключа, 
        ///                                 то ему передается сконвертированная сущность. На выходе null, если вся проверка прошла хорошо иначе текст ошибой проверки, 
        ///                                 текст ошибки будет отображен клиенту с типом сообщения Info в оповещениях
        /// </remarks>
        Dictionary<Type, ValidationLogicInfo> SupportedTypes { get; }

        /// <summary>
        /// Дополнительные методы проверки консистентности
        /// при добавлении и изменении записей в базе данных
        /// </summary>
        Dictionary<Type, ValidationLogicAdditionalInfo> AdditionalCheckSupportedTypes { get; }

        /// <summary>Справочники, которые следует объединять с собой</summary>
        /// <remarks>
        /// Ключ сущность целевая, запись которой будет прогоняться через IValidationLogicTypes, 
        /// ключ, для которого будет прогоняться IValidationLogicTypes, можно было бы проверки для справочников за один шаг, но пока планируем для каждого справочника делать 
        /// по отдельности, что бы можно было отображать, что какойто справочник не прошел проверку
        /// Значение: метод, который вернет работает с этой сущностью так как должен, если под началом находится Security класс должен позволять 
        /// читать эту информацию тоже, если не под началом или связанная сущность не найдена - вернется null
        /// </remarks>
        Dictionary<Type, Func<DataContextHelperService, long, CancellationToken, Task<IKeyedEntity>>> ClassifJoinSupportedTypes { get; }
    }
}

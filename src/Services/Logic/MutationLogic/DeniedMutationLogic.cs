using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Атрибут [LogicClass("DeniedMutationLogic")]
    /// становится запрещенным на добавление и запрета на доступ для редактирования и удаления
    /// </summary>
    public class DeniedMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="context"></param>
        public DeniedMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <summary>
        /// Выполнение основной логики до внесения изменений в БД, если SaveChangesAsync вернул 0, данный метод будет проигнорирован.
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Every change to an entity marked with this logic is refused here; the message
            // carries the entity type name and this method's name.
            throw DeniedEntityAccessException(entityEntry.Entity.GetType().Name, nameof(ApplyPreLogicAsync));
        }

        /// <summary>
        /// Выполнение проверки на права
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // No rights check is needed because ApplyPreLogicAsync refuses every change regardless
            // of the user.
            return Task.CompletedTask;
        }
    }
}

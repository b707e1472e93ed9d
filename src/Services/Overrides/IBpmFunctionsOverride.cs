using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Интерфейс, необходимый, чтобы перегрузить поведение BpmFunctions
    /// </summary>
    public interface IBpmFunctionsOverride
    {
        /// <summary>
        /// Проверка запуска бизнес-процесса по проекту
        /// </summary>
        /// <param name="isnPrj">Isn проекта</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns><c>true</c>, если бизнес-процесс запущен, <c>false</c>, если не запущен</returns>
        Task<bool> IsBpmInstanceLaunchedAsync(long isnPrj, CancellationToken cancellationToken = default);

        /// <summary>
        /// Замена или удаление роли исполнителя в задании, порожденном бизнес-процессом
        /// </summary>
        /// <param name="entry">Сущность изменения</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>Задача</returns>
        Task ReplaceRoleExecAsync(EntityEntry entry, CancellationToken cancellationToken = default);

        /// <summary>
        /// Удаление задач проекта из обработки
        /// </summary>
        /// <param name="prjRc">Карточка проекта</param>
        /// <param name="context">Контекст операции</param>
        /// <returns>Задача</returns>
        public Task DeletePrjRcProcessTasksAsync(IPrjRc prjRc, MutationContext context)
            => Task.CompletedTask;

        /// <summary>
        /// Проверка статуса задачи подиписания данных проекта
        /// </summary>
        /// <param name="prjVisaSign">Карточка проекта</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>Задача</returns>
        public Task CheckSignTaskIsFinalAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default)
            => Task.CompletedTask;

        /// <summary>
        /// Отмена задачи подиписания данных проекта
        /// </summary>
        /// <param name="prjVisaSign">Карточка проекта</param>
        /// <param name="context">Контекст middleware</param>
        /// <returns>Задача</returns>
        public Task PrjSignTaskCancelAsync(IPrjVisaSign prjVisaSign, IMiddlewareContext context)
            => Task.CompletedTask;

        /// <summary>
        /// Завершение задачи подиписания данных проекта
        /// </summary>
        /// <param name="prjVisaSign">Карточка проекта</param>
        /// <param name="context">Контекст middleware</param>
        /// <returns>Задача</returns>
        public Task PrjSignTaskCompleteAsync(IPrjVisaSign prjVisaSign, IMiddlewareContext context)
            => Task.CompletedTask;

        /// <summary>
        /// Отмена задачи визирования файлов проекта
        /// </summary>
        /// <param name="prjVisaSign">Карточка проекта</param>
        /// <param name="context">Контекст middleware</param>
        /// <returns>Задача</returns>
        public Task PrjEndorseTaskCancelAsync(IPrjVisaSign prjVisaSign, IMiddlewareContext context)
            => Task.CompletedTask;

        /// <summary>
        /// Завершение задачи визирования файлов проекта
        /// </summary>
        /// <param name="prjVisaSign">Карточка проекта</param>
        /// <param name="context">Контекст middleware</param>
        /// <returns>Задача</returns>
        public Task PrjEndorseTaskCompleteAsync(IPrjVisaSign prjVisaSign, IMiddlewareContext context)
            => Task.CompletedTask;

        /// <summary>
        /// Перевод задачи на доработку файлов проекта
        /// </summary>
        /// <param name="prjVisaSign">Карточка проекта</param>
        /// <param name="context">Контекст middleware</param>
        /// <returns>Задача</returns>
        public Task PrjTaskRefFileInWorkAsync(IPrjVisaSign prjVisaSign, IMiddlewareContext context)
            => Task.CompletedTask;

        /// <summary>
        /// Registers the process event of a task that has reached a final status. The BPM engine
        /// is outside the module; in document management nothing is registered.
        /// </summary>
        /// <param name="processTask">The task whose status became final</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>Задача</returns>
        public Task RegisterProcessEventAsync(IProcessTask processTask, CancellationToken cancellationToken = default)
            => Task.CompletedTask;

        /// <summary>
        /// Sets the term of a visa/signature record created for a task from the task's process.
        /// The BPM engine is outside the module; in document management the term is left as the
        /// caller set it.
        /// </summary>
        /// <param name="prjVisaSign">The new visa/signature record</param>
        /// <param name="processTask">The task that creates it</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>Задача</returns>
        public Task SetPrjVisaSignTermFromProcessTaskAsync(IPrjVisaSign prjVisaSign, IProcessTask processTask, CancellationToken cancellationToken = default)
            => Task.CompletedTask;
    }
}

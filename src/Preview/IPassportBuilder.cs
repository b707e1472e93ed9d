using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Storage;

using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Preview
{
    /// <summary>
    /// Построитель паспорта задачи для предпросмотра
    /// </summary>
    /// <typeparam name="T">Запись в базе данных</typeparam>
    public interface IPassportBuilder<T> where T : class, IKeyedEntity
    {
        /// <summary>
        /// Получить паспорт задачи для предпросмотра
        /// </summary>
        /// <param name="entity">Запись в базе данных</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Создание паспорта задачи</returns>
        Task<TaskPassport> GetNewTaskPassportAsync(T entity, CancellationToken cancellationToken = default);
    }
}

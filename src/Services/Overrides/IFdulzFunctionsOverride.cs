using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Classes;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Содержит методы расчёта времени подписания ЭП
    /// </summary>
    public interface IFdulzFunctionsOverride
    {
        /// <summary>
        /// Получить список электронных подписей для файла.
        /// </summary>
        /// <param name="refFile">Оригинал.</param>
        /// <param name="file">Файл.</param>
        /// <param name="signatures">Список подписей.</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        public Task<IEnumerable<IRefFileEds>> GetEdsListAsync(IRefFile refFile, FileInfoFromFdulz file, IEnumerable<FileInfoFromFdulz> signatures, CancellationToken cancellationToken = default) =>
            Task.FromResult(Enumerable.Empty<IRefFileEds>());
    }
}

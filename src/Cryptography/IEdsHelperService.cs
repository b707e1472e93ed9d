using System.Threading.Tasks;

using Briraria.Carma.Cryptography.Client;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Cryptography
{
    public interface IEdsHelperService
    {
        /// <summary>
        /// Подпись файла сертификатом, который не используется в случае производится дополнительная проверка сертификата подписи.
        /// </summary>
        /// <param name="refFileEds">Запись электронной подписи подписываемого файла.</param>
        /// <param name="content">Контент подписываемого файла.</param>
        /// <param name="signature">Подпись передаваемого файла .</param>
        /// <param name="context">Техническое сопровождение транзакции запроса. </param>
        [System.Obsolete("Используйте метод CheckBeforeDeleteSignAsync")]
        Task<bool> CheckCertIsValidAsync(IRefFileEds refFileEds, string content, string signature, IMiddlewareContext context);

        /// <summary>
        /// Takes the same inputs as the obsolete CheckCertIsValidAsync but returns a
        /// CheckCertResult instead of a bare bool.
        /// </summary>
        Task<CheckCertResult> CheckCertAsync(IRefFileEds refFileEds, string content, string signature, IMiddlewareContext context);

        Task<SignInfo[]> GetSignInfosAsync(IRefFileEds refFileEds, IMiddlewareContext context);

        /// <summary>
        /// The attribute only produces a warning, so existing callers still compile.
        /// HasServerCrypto is the replacement it names.
        /// </summary>
        [System.Obsolete("Используйте HasServerCrypto")]
        Task<bool> HasServerCryptoAsync(System.Threading.CancellationToken cancellationToken = default);

        bool HasServerCrypto();
    }
}

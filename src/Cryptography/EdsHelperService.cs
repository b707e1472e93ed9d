using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Briraria.Carma.Cryptography.Client;
using Briraria.Delo.CryptographyNew;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Cryptography
{
    /// <summary>
    /// The checks of a file's signature record through the crypto server. Without a crypto server
    /// no certificate can be checked.
    /// </summary>
    public class EdsHelperService : IEdsHelperService
    {
        private readonly CarmaHelper _carmaHelper = new CarmaHelper();

        /// <inheritdoc />
        [Obsolete("Используйте метод CheckBeforeDeleteSignAsync")]
        public async Task<bool> CheckCertIsValidAsync(IRefFileEds refFileEds, string content, string signature, IMiddlewareContext context)
            => (await CheckCertAsync(refFileEds, content, signature, context)).IsSuccess();

        /// <summary>
        /// The signature given (base64, detached from the content) must be made by the certificate
        /// that the record names.
        /// </summary>
        public Task<CheckCertResult> CheckCertAsync(IRefFileEds refFileEds, string content, string signature, IMiddlewareContext context)
        {
            if (!HasServerCrypto())
                return Task.FromResult(CheckCertResult.Fail(ErrorHelper.CommonBusinessError<BusinessLogicException>("EDS_CERT_UNABLE_TO_CHECK")));

            SignInfo[] signInfos = _carmaHelper.GetSignInfo(Convert.FromBase64String(content), Convert.FromBase64String(signature));

            return Task.FromResult(signInfos.Any(p => p.SignCert?.CertId == refFileEds.IdCertificate)
                ? CheckCertResult.Success()
                : CheckCertResult.Fail(ErrorHelper.CommonBusinessError<BusinessLogicException>("EDS_CERT_UNABLE_TO_CHECK")));
        }

        /// <summary>
        /// The signer's details as read from the signature when the record was made.
        /// </summary>
        public Task<SignInfo[]> GetSignInfosAsync(IRefFileEds refFileEds, IMiddlewareContext context)
            => Task.FromResult(new[]
            {
                new SignInfo
                {
                    SignCert = new CertInfo { CertId = refFileEds.IdCertificate, Subject = refFileEds.CertificateOwner },
                    SignTime = refFileEds.SigningDate
                }
            });

        /// <inheritdoc />
        [Obsolete("Используйте HasServerCrypto")]
        public Task<bool> HasServerCryptoAsync(CancellationToken cancellationToken = default) => Task.FromResult(HasServerCrypto());

        /// <inheritdoc />
        public bool HasServerCrypto() => _carmaHelper.HasServerCrypto;
    }
}

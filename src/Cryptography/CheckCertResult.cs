using System;

namespace Briraria.Delo.Platform.Storage.Cryptography
{
    /// <summary>
    /// Класс для передачи результата проверок сертификата внутри метода <see cref="CertificateChecker.CheckCert(X509.Cer, DateTime?, bool)" />
    /// Нужен в текущем виде, потому что в С# нет типа Either
    /// (https://docs.microsoft.com/ru-ru/dotnet/api/system.componentmodel.dataannotations.validation.validationresult)
    /// </summary>
    public class CheckCertResult
    {
        /// <summary>
        /// Both flags start false and exactly one is set by a constructor, so a result is never
        /// both success and failure.
        /// </summary>
        private readonly bool _success;
        private readonly bool _fail;
        private readonly Exception _ex;

        /// <summary>
        /// Private constructors force creation through Success and Fail, keeping the two flags
        /// mutually exclusive.
        /// </summary>
        private CheckCertResult()
        {
            _success = true;
        }

        /// <summary>
        /// The exception is stored as given; it is not checked for null, so a failed result may
        /// still have a null Exception.
        /// </summary>
        private CheckCertResult(Exception ex)
        {
            _fail = true;
            _ex = ex;
        }

        public static CheckCertResult Success()
        {
            return new CheckCertResult();
        }

        public static CheckCertResult Fail(Exception ex)
        {
            return new CheckCertResult(ex);
        }

        public bool IsSuccess()
        {
            return _success;
        }

        public bool IsFail()
        {
            return _fail;
        }

        /// <summary>
        /// Always null for a successful result.
        /// </summary>
        public Exception Exception { get { return _ex; } }
    }
}

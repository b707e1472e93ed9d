using Briraria.Carma.Cryptography.Client;
using Briraria.Delo.CryptographyNew;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Classes;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Fdulz.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Переопределение функции расчёта времени создания ЭП
    /// </summary>
    internal class FdulzFunctionsOverrideDelo : IFdulzFunctionsOverride
    {
        private readonly IDataContext _dataContext;
        private readonly SysParmsCachingService _sysParmsCachingService;
        private readonly IFdulzClient _fdulzClient;

        public FdulzFunctionsOverrideDelo(
            IDataContext dataContext,
            SysParmsCachingService sysParmsCachingService,
            IFdulzClient fdulzClient)
        {
            _dataContext = dataContext;
            _sysParmsCachingService = sysParmsCachingService;
            _fdulzClient = fdulzClient;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<IRefFileEds>> GetEdsListAsync(IRefFile refFile, FileInfoFromFdulz file, IEnumerable<FileInfoFromFdulz> signatures, CancellationToken cancellationToken = default)
        {
            List<IRefFileEds> refFileEdsList = new List<IRefFileEds>();
            // Signature files are read from the gate folder by their Id, so the gate must be known
            // before the loop.
            var gate = await _fdulzClient.GetGateAsync();
            // для каждой подписи этого файла нужно создать свою запись в IRefFileEds
            var fileEdsList = signatures.Where(f => f.RefName.Equals(file.Name));
            foreach (var fileEds in fileEdsList)
            {
                IRefFileEds newRefFileEds = _dataContext.CreateRefFileEds();
                newRefFileEds.RefFile = refFile;
                // The extension check is case-insensitive because the name is lowered first; such
                // files get no signature details.
                if (file.Name.ToLower().EndsWith(".as"))
                {
                    //отделенная подпись, нет подписанных данных, нечего проверять
                    newRefFileEds.IsnSignKind = 0;
                }
                else
                {
                    var edsHelper = new CarmaHelper();
                    var signatureEdsFile = Path.Combine(gate, fileEds.Id);
                    if (!File.Exists(signatureEdsFile))
                    {
                        // A signature whose file is missing in the gate is skipped entirely and no
                        // record is added for it.
                        continue;
                    }
                    newRefFileEds.IsnSignKind = 0;
                    FileStream streamDataEds = new FileStream(signatureEdsFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    MemoryStream edsStream = new MemoryStream();
                    await streamDataEds.CopyToAsync(edsStream, cancellationToken);

                    // The whole signature file is held in memory to be parsed into signer details.
                    var edsData = edsStream.ToArray();
                    //#SRVSRBDEV-7236, #SRVSRBDEV-7559: реквизиты подписей берутся сразу из ЭП
                    if (edsHelper.HasServerCrypto && edsHelper.HasWebEdsParams)
                    {
                        // attached подпись - приходит от Cloudcrypt в виде константной строки "attached"
                        // есть расширение проверок подписей в DeloCompatibilityAdapter, но 
                        // там подписей с такой константой не было, поэтому можно GetSignInfo не вызывать
                        var signInfoes = GetSignInfo(edsHelper, edsData);
                        if (signInfoes != null && signInfoes.Length > 0)
                        {
                            // Only the first signer's certificate, owner and signing time are
                            // recorded, even if the signature holds several.
                            var si = signInfoes[0];
                            newRefFileEds.IdCertificate = si.SignCert.CertId;
                            //базе делопроизводства нужна только персона - передаем для пересылки в Refdocument
                            newRefFileEds.CertificateOwner = si.SignCert.Subject;
                            newRefFileEds.SigningDate = si.SignTime;
                        }
                    }

                    // Streams are closed only on this path; an exception while reading or parsing
                    // leaves them open.
                    streamDataEds?.Close();
                    edsStream?.Close();
                }

                refFileEdsList.Add(newRefFileEds);
            }
            return refFileEdsList;
        }

        private static SignInfo[] GetSignInfo(CarmaHelper edsHelper, byte[] edsData)
        {
            // определяем attached подпись - в api ExternalCommand("sign-sh-gost", "begin") строкой "attached"
            if (Encoding.ASCII.GetBytes("attached").SequenceEqual(edsData))
            {
                return null;
            }
            // на данный момент метод GetSignInfo зашит на проверку detached подписи, первый параметр - это не данные, 
            // а пустой массив - это параметр для расширений есть, если понадобится добавить attached подписи
            return edsHelper.GetSignInfo(new byte[1], edsData);
        }
    }
}

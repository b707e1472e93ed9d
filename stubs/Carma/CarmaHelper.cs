// Stand-in for the crypto helper shipped with the crypto server client (Briraria.Delo.CryptographyNew,
// CarmaHelper): whether a crypto server and the web signature parameters are configured, and the
// details of a signature read by that server. There is no crypto server here: both flags say no,
// so the callers record a signature without its details, and reading one is refused.
using Briraria.Carma.Cryptography.Client;

namespace Briraria.Delo.CryptographyNew;

public class CarmaHelper
{
    /// <summary>
    /// Whether a crypto server is configured for this server: never here.
    /// </summary>
    public bool HasServerCrypto => false;

    /// <summary>
    /// Whether the web signature parameters are configured: never here.
    /// </summary>
    public bool HasWebEdsParams => false;

    /// <summary>
    /// The signers of a signature (detached from data): needs the crypto server, which is not here.
    /// </summary>
    public SignInfo[] GetSignInfo(byte[] data, byte[] signature) =>
        throw new NotSupportedException("No crypto server is configured: a signature cannot be read.");
}

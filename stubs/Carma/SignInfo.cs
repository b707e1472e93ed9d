// Stand-in for the crypto server client (Briraria.Carma.Cryptography.Client): what it reads from a
// signature: the signer's certificate (SignCert) and the signing time (SignTime). The return type
// of IEdsHelperService.GetSignInfosAsync and CarmaHelper.GetSignInfo.
namespace Briraria.Carma.Cryptography.Client;

public class SignInfo
{
    /// <summary>
    /// The certificate of the signer.
    /// </summary>
    public CertInfo SignCert { get; set; }

    /// <summary>
    /// When the signature was made, as the signature states it.
    /// </summary>
    public DateTime? SignTime { get; set; }
}

/// <summary>
/// A certificate as the crypto server describes it: its id and its owner (subject).
/// </summary>
public class CertInfo
{
    public string CertId { get; set; }

    public string Subject { get; set; }
}

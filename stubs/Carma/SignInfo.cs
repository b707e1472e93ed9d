// Stand-in for the crypto server client (Briraria.Carma.Cryptography.Client): what it reads from a
// signature. Only the type is used here (the return type of IEdsHelperService.GetSignInfosAsync).
namespace Briraria.Carma.Cryptography.Client;

public class SignInfo
{
}

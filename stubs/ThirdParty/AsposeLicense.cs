// Stand-in for the host platform's licensing of the paid document library
// (Briraria.Platform.ThirdParty.AsposeLicense): the stand-in library needs no licence, so there is
// nothing to set.
namespace Briraria.Platform.ThirdParty.AsposeLicense;

public static class SetAsposeLicense
{
    public static void WordsLicense()
    {
    }
}

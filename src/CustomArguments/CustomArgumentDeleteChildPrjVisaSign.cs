/*
 * An empty internal class whose instances carry nothing but their type.
 */
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    internal class CustomArgumentDeleteChildPrjVisaSign
    {
    }
}

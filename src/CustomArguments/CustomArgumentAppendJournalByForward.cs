/*
 * An empty public class whose instances carry nothing but their type.
 */
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    public class CustomArgumentAppendJournalByForward
    {

    }
}

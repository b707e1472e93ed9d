/*
 * Holds three integer ids named Base, Application and Draft.
 */
namespace Briraria.Delo.Platform.Storage.Constants
{
    public class FileTypeClIds
    { 
        public const int Base = 1;
        public const int Application = 2;
        public const int Draft = 3;
    }
}

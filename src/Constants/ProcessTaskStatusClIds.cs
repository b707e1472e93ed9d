/*
 * Integer ids for process task statuses, numbered from Created (1) through Canceled (5).
 */
namespace Briraria.Delo.Platform.Storage.Constants
{
    public class ProcessTaskStatusClIds
    {
        public const int Created = 1;
        public const int InWork = 2;
        public const int Completed = 3;
        public const int AutoCompleted = 4;
        public const int Canceled = 5;
    }
}

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// The purpose of a nested save that a card's logic makes after its own: which part of the
    /// card's work it carries, so that the logics it runs can tell it from a save of the client.
    /// </summary>
    public class CustomArgumentSaveContextMode
    {
        /// <summary>
        /// The save creates the card's extra attribute values with their defaults.
        /// </summary>
        public const string ArCab = "AR_CAB";

        /// <summary>
        /// The save adds the rows that the docgroup's defaults give a new card (journal,
        /// nomenclature), numbered in turn.
        /// </summary>
        public const string QueueNums = "QUEUE_NUMS";

        public string Mode { get; set; }
    }
}

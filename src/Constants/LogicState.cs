namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// NotPassed is zero, so a default-initialised value reads as NotPassed.
    /// </summary>
    public enum LogicState
    {
        NotPassed = 0,

        /// <summary>
        /// Nothing recorded for the logic: the same as NotPassed.
        /// </summary>
        None = NotPassed,

        /// <summary>
        /// The logic waits to run for the object: nothing has passed it yet (the same as NotPassed).
        /// </summary>
        WaitPass = NotPassed,

        /// <summary>
        /// Nothing recorded for the logic yet: the same as NotPassed.
        /// </summary>
        NotSet = NotPassed,

        /// <summary>
        /// The logic has not processed the object yet: the same as NotPassed.
        /// </summary>
        NotProcessed = NotPassed,
        
        StraightPassed = 1,
        
        ReversePassed = 2
    }
}

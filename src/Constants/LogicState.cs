namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// NotPassed is zero, so a default-initialised value reads as NotPassed.
    /// </summary>
    public enum LogicState
    {
        NotPassed = 0,
        
        StraightPassed = 1,
        
        ReversePassed = 2
    }
}

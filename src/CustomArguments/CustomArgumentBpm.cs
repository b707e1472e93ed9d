namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Marks a save made by a business process (IsBpm).
    /// </summary>
    public class CustomArgumentBpm
    {
        public bool? IsBpm { get; set; }
    }
}

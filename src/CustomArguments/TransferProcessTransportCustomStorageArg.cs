namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// The stage a project draft is moved to after its save (see TransitionsSchemeHelper).
    /// </summary>
    public class TransferProcessTransportCustomStorageArg
    {
        public long? PrjStage { get; set; }
    }
}

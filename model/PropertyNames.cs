namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// Names of entity properties, for the code that asks an entry which fields changed.
/// </summary>
public static class PropertyNames
{
    /// <summary>Properties of <see cref="IDocRc"/>.</summary>
    public static class DocRc
    {
        public const string Consists = nameof(IDocRc.Consists);
        public const string Cito = nameof(IDocRc.Cito);
        public const string Note = nameof(IDocRc.Note);
        public const string Nothardcopy = nameof(IDocRc.Nothardcopy);
        public const string IsnDelivery = nameof(IDocRc.IsnDelivery);
        public const string FreeNum = nameof(IDocRc.FreeNum);
        public const string OrderNum = nameof(IDocRc.OrderNum);
        public const string ControlState = nameof(IDocRc.ControlState);
    }
}

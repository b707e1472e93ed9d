namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  /// <summary>
  /// The kind of card that a document group registers its documents on: the group's RcType, the
  /// value that a new card's KindDoc is taken from.
  /// </summary>
  public class CardKind
  {
    /// <summary>
    /// The id of the card kind (DocgroupCl.RcType); null for a group without one, such as a node.
    /// </summary>
    public long? IdFdocGroup { get; private set; }

    public CardKind(long? idFdocGroup)
    {
      IdFdocGroup = idFdocGroup;
    }
  }
}

using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Helpers;

/// <summary>
/// The instances of one registration card: its originals, numbered by the card's Specimen list
/// ("1,2,3"), and the copies made of them. A send row names the instance it carries in Consists:
/// "N" for original N (FlagOriginal 1), "N/M" for copy M of original N (FlagOriginal 0) when the
/// docgroup counts copies. The enumerator knows which instances the card's rows already hold and
/// hands out the next one for a new recipient.
/// </summary>
public class DocRcInstanceEnumerator
{
    /// <summary>
    /// One instance of the card.
    /// </summary>
    public class DocRcInstance
    {
        public bool IsOriginal { get; init; }

        public long OriginalNum { get; init; }

        /// <summary>
        /// The number of a copy of the original (0 for the original itself, and for copies that
        /// are not counted).
        /// </summary>
        public long CopyNum { get; init; }

        /// <summary>
        /// A row of the card already holds this instance.
        /// </summary>
        public bool Marked { get; set; }

        /// <summary>
        /// The text a send row keeps in Consists for this instance.
        /// </summary>
        public string Consists => IsOriginal ? OriginalNum.ToString() : CopyNum > 0 ? $"{OriginalNum}/{CopyNum}" : string.Empty;

        /// <summary>
        /// The send row's FlagOriginal for this instance: 1 original, 0 copy.
        /// </summary>
        public long FlagOriginal => IsOriginal ? 1L : 0L;
    }

    private readonly bool _countCopies;
    private readonly MarkMode? _markMode;

    /// <summary>
    /// The originals of the card, in the order of its Specimen list, followed by the copies given
    /// out so far.
    /// </summary>
    public List<DocRcInstance> DocRcInstanceList { get; } = new();

    /// <summary>
    /// Reads the card's originals from its Specimen and marks the instances that the given rows
    /// already hold: send rows by FlagOriginal and Consists, journal rows by OriginalNum. The
    /// caller passes only the rows that count (not deleted).
    /// </summary>
    /// <param name="docRc">The card.</param>
    /// <param name="countCopies">The card's docgroup counts copies (IsCopycount 1): copies get numbers "N/M".</param>
    /// <param name="refSends">The card's send rows.</param>
    /// <param name="journals">The card's journal rows.</param>
    /// <param name="markMode">The mode of the rows to be marked; Forward hands out copies only.</param>
    public DocRcInstanceEnumerator(IDocRc docRc, bool countCopies, IEnumerable<IRefSend>? refSends = null,
        IEnumerable<IJournal>? journals = null, MarkMode? markMode = null)
    {
        _countCopies = countCopies;
        _markMode = markMode;

        if (TryParseSpecimen(docRc.Specimen, out var originals))
        {
            foreach (var num in originals.Distinct())
            {
                DocRcInstanceList.Add(new DocRcInstance { IsOriginal = true, OriginalNum = num });
            }
        }

        foreach (var send in refSends ?? Enumerable.Empty<IRefSend>())
        {
            MarkGiven(send.FlagOriginal, send.Consists);
        }

        foreach (var journal in journals ?? Enumerable.Empty<IJournal>())
        {
            if (journal.OriginalNum > 0)
            {
                MarkGiven(1L, journal.OriginalNum.ToString());
            }
        }
    }

    /// <summary>
    /// The Consists text of a row can be marked against the card's instances: it is empty, or its
    /// original number is one of the card's originals.
    /// </summary>
    public bool CanMark(string? consists)
    {
        if (string.IsNullOrWhiteSpace(consists))
        {
            return true;
        }

        return TryParseOrigNum(consists.Split('/')[0], out var origNum, false)
               && DocRcInstanceList.Exists(d => d.IsOriginal && d.OriginalNum == origNum);
    }

    /// <summary>
    /// The instance for the next recipient, marked as given: the first original not yet held by a
    /// row (not in Forward mode, where the originals stay with the card), otherwise a copy of the
    /// first original, numbered after the copies given so far when copies are counted. Null when
    /// the card has no originals.
    /// </summary>
    public DocRcInstance? Next()
    {
        if (_markMode != MarkMode.Forward)
        {
            var original = DocRcInstanceList.FirstOrDefault(d => d.IsOriginal && !d.Marked);
            if (original != null)
            {
                original.Marked = true;
                return original;
            }
        }

        var first = DocRcInstanceList.FirstOrDefault(d => d.IsOriginal);
        if (first == null)
        {
            return null;
        }

        var copy = new DocRcInstance
        {
            IsOriginal = false,
            OriginalNum = first.OriginalNum,
            CopyNum = _countCopies ? NextCopyNum(first.OriginalNum) : 0,
            Marked = true,
        };
        DocRcInstanceList.Add(copy);
        return copy;
    }

    /// <summary>
    /// Reads one original number: a whole positive number. Strict parsing takes digits only;
    /// otherwise blanks around the number are allowed.
    /// </summary>
    public static bool TryParseOrigNum(string? value, out long origNum, bool strict)
    {
        origNum = 0;
        if (value == null)
        {
            return false;
        }

        var text = strict ? value : value.Trim();
        if (text.Length == 0 || !text.All(char.IsDigit))
        {
            return false;
        }

        return long.TryParse(text, out origNum) && origNum > 0;
    }

    /// <summary>
    /// Reads a Specimen list of original numbers separated by commas ("1,2,3"), in its order. False
    /// for an empty list or one with an item that is not an original number.
    /// </summary>
    public static bool TryParseSpecimen(string? specimen, out List<long> specimenList)
    {
        specimenList = new List<long>();
        if (string.IsNullOrWhiteSpace(specimen))
        {
            return false;
        }

        foreach (var item in specimen.Split(','))
        {
            if (!TryParseOrigNum(item, out var num, false))
            {
                specimenList.Clear();
                return false;
            }

            specimenList.Add(num);
        }

        return true;
    }

    private void MarkGiven(long? flagOriginal, string? consists)
    {
        if (string.IsNullOrWhiteSpace(consists))
        {
            return;
        }

        var parts = consists.Split('/');
        if (!TryParseOrigNum(parts[0], out var origNum, false))
        {
            return;
        }

        if (flagOriginal == 1L)
        {
            var original = DocRcInstanceList.FirstOrDefault(d => d.IsOriginal && d.OriginalNum == origNum);
            if (original != null)
            {
                original.Marked = true;
            }
        }
        else if (flagOriginal == 0L && parts.Length == 2 && TryParseOrigNum(parts[1], out var copyNum, false))
        {
            DocRcInstanceList.Add(new DocRcInstance { IsOriginal = false, OriginalNum = origNum, CopyNum = copyNum, Marked = true });
        }
    }

    private long NextCopyNum(long origNum)
        => DocRcInstanceList.Where(d => !d.IsOriginal && d.OriginalNum == origNum).Select(d => d.CopyNum).DefaultIfEmpty(0).Max() + 1;
}

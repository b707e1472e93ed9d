// Stand-in for Aspose.Words, a paid document library that renders HTML into PDF; no served package
// does that. Plain: only the members the module calls. The document keeps the text of the inserted
// HTML (tags dropped, line breaks at block ends) and Save writes that text as a plain PDF
// (Briraria.Platform.Converter.Converters.FileToPdf.TextPdf), without the library's layout.
using System.Net;
using System.Text.RegularExpressions;
using Briraria.Platform.Converter.Converters.FileToPdf;

namespace Aspose.Words
{
    public class Document
    {
        internal List<string> Lines { get; } = [];

        public void RemoveAllChildren() => Lines.Clear();

        public void Save(Stream stream, Saving.SaveOptions saveOptions) => TextPdf.Write(Lines, stream);
    }

    public class DocumentBuilder(Document document)
    {
        public void InsertHtml(string html)
        {
            var text = Regex.Replace(html ?? "", @"<\s*(br|/p|/div|/h\d|/li|/tr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            document.Lines.AddRange(WebUtility.HtmlDecode(text).Split('\n').Select(p => p.Trim()).Where(p => p.Length > 0));
        }
    }
}

namespace Aspose.Words.Saving
{
    public abstract class SaveOptions
    {
    }

    public class PdfSaveOptions : SaveOptions
    {
        public int JpegQuality { get; set; }
    }
}

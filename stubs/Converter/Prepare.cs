// Stand-in for the host platform's task document converter (Briraria.Platform.Converter.Converters.TaskToPdf):
// Prepare2Docx fills a Word template from a task passport with the served Open XML SDK (the text of
// each bookmark named as a passport field or as one of its other bookmarks, the custom properties,
// and the stamp image at the bookmark STAMP); Prepare2Pdf writes the filled document's text as a
// plain PDF (FileToPdf.TextPdf: the contents, not the layout, which the host renders with a paid
// library) and appends the pages of the attached PDFs.
using Briraria.Platform.Converter.Converters.FileToPdf;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;
using DocumentFormat.OpenXml.Wordprocessing;
using UglyToad.PdfPig.Writer;
using A = DocumentFormat.OpenXml.Drawing;
using Dw = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using Pic = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Briraria.Platform.Converter.Converters.TaskToPdf;

public static class Prepare2Docx
{
    /// <summary>The bookmark that takes the stamp image.</summary>
    public const string StampBookmark = "STAMP";

    /// <summary>
    /// Writes into output a copy of the template (a .docx) filled from the passport; the template
    /// stream is left as it is. An empty or absent stamp puts no image.
    /// </summary>
    public static void Run(Stream template, TaskPassport passport, Stream output, Stream stamp)
    {
        using var buffer = new MemoryStream();
        template.CopyTo(buffer);
        using (var document = WordprocessingDocument.Open(buffer, true))
        {
            var main = document.MainDocumentPart;
            var values = Values(passport);
            foreach (var bookmark in main.Document.Descendants<BookmarkStart>().ToList())
            {
                if (values.TryGetValue(bookmark.Name?.Value ?? "", out var value) && !string.IsNullOrEmpty(value))
                    bookmark.InsertAfterSelf(TextRun(value));
                else if (bookmark.Name?.Value == StampBookmark && stamp is { Length: > 0 })
                    bookmark.InsertAfterSelf(StampRun(main, stamp));
            }

            if (passport.CustomProperties is { Count: > 0 })
                SetCustomProperties(document, passport.CustomProperties);
            main.Document.Save();
        }

        buffer.Position = 0;
        buffer.CopyTo(output);
    }

    private static Dictionary<string, string> Values(TaskPassport passport)
    {
        static string Lines(IEnumerable<string> lines) => string.Join("\n", lines.Where(p => !string.IsNullOrWhiteSpace(p)));
        var values = new Dictionary<string, string>
        {
            [nameof(passport.ANNOTATION)] = passport.ANNOTATION,
            [nameof(passport.EXERINFO)] = passport.EXERINFO,
            [nameof(passport.ACCOST)] = passport.ACCOST,
            [nameof(passport.REFNUMDATE)] = passport.REFNUMDATE,
            [nameof(passport.REFCRPNUMDATE)] = passport.REFCRPNUMDATE,
            [nameof(passport.SIGNERLIST)] = Lines((passport.SIGNERLIST ?? []).Select(p => $"{p.SIGNERPOST} {p.SIGNERNAME}".Trim())),
            [nameof(passport.SIGNERDATELIST)] = Lines((passport.SIGNERDATELIST ?? []).Select(p => $"{p.SIGNERNAME} {p.SIGNDATE:dd.MM.yyyy}".Trim())),
            [nameof(passport.ADDRLIST)] = Lines((passport.ADDRLIST ?? []).Select(p => $"{p.ADDRORG} {p.ADDRPOST} {p.ADDRNAME}".Trim())),
        };
        foreach (var other in passport.OTHERBOOKMARKLIST ?? [])
            values[other.Name] = other.Value;
        return values;
    }

    private static Run TextRun(string value)
    {
        var run = new Run();
        var lines = value.Split('\n');
        for (var i = 0; i < lines.Length; i++)
        {
            if (i > 0)
                run.Append(new Break());
            run.Append(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
        }

        return run;
    }

    private static Run StampRun(MainDocumentPart main, Stream stamp)
    {
        var image = main.AddImagePart(ImagePartType.Png);
        stamp.Position = 0;
        image.FeedData(stamp);
        var id = main.GetIdOfPart(image);
        const long cx = 1800000, cy = 900000;
        var picture = new Pic.Picture(
            new Pic.NonVisualPictureProperties(new Pic.NonVisualDrawingProperties { Id = 0U, Name = "stamp" }, new Pic.NonVisualPictureDrawingProperties()),
            new Pic.BlipFill(new A.Blip { Embed = id }, new A.Stretch(new A.FillRectangle())),
            new Pic.ShapeProperties(new A.Transform2D(new A.Offset { X = 0L, Y = 0L }, new A.Extents { Cx = cx, Cy = cy }),
                new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));
        var inline = new Dw.Inline(
            new Dw.Extent { Cx = cx, Cy = cy },
            new Dw.DocProperties { Id = 1U, Name = "stamp" },
            new A.Graphic(new A.GraphicData(picture) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }));
        return new Run(new Drawing(inline));
    }

    private static void SetCustomProperties(WordprocessingDocument document, List<CustomProperty> properties)
    {
        var part = document.CustomFilePropertiesPart ?? document.AddCustomFilePropertiesPart();
        part.Properties ??= new Properties();
        var pid = 2;
        foreach (var property in properties)
        {
            part.Properties.Append(new CustomDocumentProperty(new VTLPWSTR(property.Value ?? ""))
            {
                FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}",
                PropertyId = pid++,
                Name = property.Name,
            });
        }

        part.Properties.Save();
    }
}

public static class Prepare2Pdf
{
    /// <summary>
    /// Writes into output the PDF of the filled document (a .docx) followed by the pages of each
    /// attached PDF marked true, in the dictionary's order; each attachment is read from its start.
    /// </summary>
    public static void Run(Stream docx, TaskPassport passport, Stream output, Dictionary<Stream, bool> attachments,
        PdfFormat format, PdfVersion version, int optimize)
    {
        var documents = new List<byte[]> { TextPdf.Build(TextPdf.WordLines(docx)) };
        foreach (var (stream, append) in attachments ?? [])
        {
            if (!append)
                continue;
            using var buffer = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(buffer);
            documents.Add(buffer.ToArray());
        }

        output.Write(documents.Count == 1 ? documents[0] : PdfMerger.Merge(documents));
    }
}

// Stand-in for the host platform's file-to-PDF converters (Briraria.Platform.Converter.Converters.FileToPdf),
// which render with a paid library. Here the served Open XML SDK reads the text of a Word document,
// a workbook's cells and a presentation's slides, and PdfPig writes that text (and an image as a
// page) into a plain PDF: the contents, not the layout. Characters outside ASCII are written as '?'
// (the standard PDF font has no others).
using DocumentFormat.OpenXml.Packaging;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Word = DocumentFormat.OpenXml.Wordprocessing;
using Sheet = DocumentFormat.OpenXml.Spreadsheet;
using Drawing = DocumentFormat.OpenXml.Drawing;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

public enum PdfFormat
{
    Pdf,
}

public enum PdfVersion
{
    Pdf17,
}

public static class AsposeWordConverter
{
    public static void Convert(Stream input, Stream output, PdfFormat format, PdfVersion version, int optimize)
        => TextPdf.Write(TextPdf.WordLines(input), output);
}

public static class AsposeExcelConverter
{
    public static void Convert(Stream input, Stream output, PdfFormat format, PdfVersion version, int optimize)
    {
        using var workbook = SpreadsheetDocument.Open(input, false);
        var strings = workbook.WorkbookPart.SharedStringTablePart?.SharedStringTable.Elements<Sheet.SharedStringItem>()
            .Select(p => p.InnerText).ToList() ?? [];
        var lines = new List<string>();
        foreach (var sheet in workbook.WorkbookPart.WorksheetParts)
        {
            foreach (var row in sheet.Worksheet.Descendants<Sheet.Row>())
            {
                lines.Add(string.Join("\t", row.Elements<Sheet.Cell>().Select(c =>
                    c.DataType?.Value == Sheet.CellValues.SharedString ? strings[int.Parse(c.CellValue.Text)] : c.InnerText)));
            }
        }

        TextPdf.Write(lines, output);
    }
}

public static class AsposePowerPointConverter
{
    public static void Convert(Stream input, Stream output, PdfFormat format, PdfVersion version, int optimize)
    {
        using var presentation = PresentationDocument.Open(input, false);
        var lines = presentation.PresentationPart.SlideParts
            .SelectMany(p => p.Slide.Descendants<Drawing.Paragraph>().Select(x => x.InnerText))
            .ToList();
        TextPdf.Write(lines, output);
    }
}

public static class AsposeImageConverter
{
    /// <summary>A PNG or JPEG image as a page of its own size.</summary>
    public static void Convert(Stream input, Stream output, PdfFormat format, PdfVersion version, int optimize)
    {
        using var buffer = new MemoryStream();
        input.CopyTo(buffer);
        var bytes = buffer.ToArray();
        var builder = new PdfDocumentBuilder();
        var page = builder.AddPage(PageSize.A4);
        var area = new PdfRectangle(0, 0, page.PageSize.Width, page.PageSize.Height);
        if (bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == (byte)'P')
            page.AddPng(bytes, area);
        else
            page.AddJpeg(bytes, area);
        output.Write(builder.Build());
    }
}

/// <summary>
/// Lines of text written onto A4 pages in the standard Helvetica font.
/// </summary>
public static class TextPdf
{
    public static List<string> WordLines(Stream docx)
    {
        using var document = WordprocessingDocument.Open(docx, false);
        return document.MainDocumentPart.Document.Body.Descendants<Word.Paragraph>().Select(p => p.InnerText).ToList();
    }

    public static void Write(IEnumerable<string> lines, Stream output) => output.Write(Build(lines));

    public static byte[] Build(IEnumerable<string> lines)
    {
        const double size = 11, leading = 14, margin = 56;
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        var page = builder.AddPage(PageSize.A4);
        var y = page.PageSize.Height - margin;
        foreach (var line in lines)
        {
            if (y < margin)
            {
                page = builder.AddPage(PageSize.A4);
                y = page.PageSize.Height - margin;
            }

            var text = new string(line.Select(c => c is >= ' ' and <= '~' ? c : c == '\t' ? ' ' : '?').ToArray());
            if (text.Length > 0)
                page.AddText(text, size, new PdfPoint(margin, y), font);
            y -= leading;
        }

        return builder.Build();
    }
}

// Stand-in for the host platform's converter module settings (Briraria.Platform.Converter.Module):
// the PDF form and version the converters write, the JPEG quality of exported images (0 keeps the
// converter's own) and the file extensions that each converter takes.
using Briraria.Platform.Converter.Converters.FileToPdf;

namespace Briraria.Platform.Converter.Module;

public class Settings
{
    public static Settings Current { get; set; } = new();

    /// <summary>The PDF form of a task document (a project's clean copy).</summary>
    public PdfFormat PdfTaskFormat { get; set; } = PdfFormat.Pdf;

    /// <summary>The PDF form of a converted file.</summary>
    public PdfFormat PdfFormat { get; set; } = PdfFormat.Pdf;

    public PdfVersion PdfVersion { get; set; } = PdfVersion.Pdf17;

    public int PdfExportOptimize { get; set; }

    public List<string> HtmlExt { get; set; } = [".htm", ".html"];

    public List<string> WordExt { get; set; } = [".docx", ".docm", ".dotx"];

    public List<string> ExcelExt { get; set; } = [".xlsx", ".xlsm"];

    public List<string> PowerPointExt { get; set; } = [".pptx", ".ppsx"];

    public List<string> ImageExt { get; set; } = [".png", ".jpg", ".jpeg"];
}

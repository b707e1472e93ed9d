// Stand-in for the ResXResourceReader.NetStandard package (System.Resources.NetStandard), which the
// package registry here does not serve: writes resources (text, and bytes as base64) as a .resx file.
using System.Resources;
using System.Xml.Linq;

namespace System.Resources.NetStandard;

public sealed class ResXResourceWriter(string fileName) : IResourceWriter
{
    private readonly List<XElement> _resources = [];
    private bool _written;

    public void AddResource(string name, string value) => _resources.Add(Data(name, value));

    /// <summary>
    /// Objects other than byte arrays are stored here as their ToString text, while the library's
    /// writer keeps their type and serializes them.
    /// </summary>
    public void AddResource(string name, object value)
    {
        if (value is byte[] bytes)
            AddResource(name, bytes);
        else
            AddResource(name, value?.ToString());
    }

    public void AddResource(string name, byte[] value)
    {
        var data = Data(name, Convert.ToBase64String(value));
        data.Add(new XAttribute("type", "System.Byte[], mscorlib"), new XAttribute("mimetype", "application/x-microsoft.net.object.bytearray.base64"));
        _resources.Add(data);
    }

    public void Generate()
    {
        if (_written)
            return;
        _written = true;
        new XDocument(new XElement("root",
            Header("resmimetype", "text/microsoft-resx"),
            Header("version", "2.0"),
            Header("reader", "System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"),
            Header("writer", "System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"),
            _resources))
            .Save(fileName);
    }

    public void Close() => Generate();

    public void Dispose() => Generate();

    private static XElement Data(string name, string value)
        => new("data", new XAttribute("name", name), new XAttribute(XNamespace.Xml + "space", "preserve"), new XElement("value", value));

    private static XElement Header(string name, string value) => new("resheader", new XAttribute("name", name), new XElement("value", value));
}

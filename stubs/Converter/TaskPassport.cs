// Stand-in for the host platform's document converter (Briraria.Platform.Converter.Converters.TaskToPdf):
// the task passport, the data that fills a document template's bookmarks (signers, addressees,
// executor, the linked document, the salutation, other bookmarks and custom properties).
namespace Briraria.Platform.Converter.Converters.TaskToPdf;

public class TaskPassport
{
    /// <summary>The summary of the document.</summary>
    public string ANNOTATION { get; set; }

    /// <summary>The custom properties written into the document.</summary>
    public List<CustomProperty> CustomProperties { get; set; }

    /// <summary>Further bookmarks by name.</summary>
    public List<OtherBookmark> OTHERBOOKMARKLIST { get; set; }

    /// <summary>The signers, in signing order.</summary>
    public List<SignerInfo> SIGNERLIST { get; set; }

    /// <summary>The signers with their signing dates.</summary>
    public List<SignerInfo> SIGNERDATELIST { get; set; }

    /// <summary>The addressees.</summary>
    public List<AddrInfo> ADDRLIST { get; set; }

    /// <summary>The executor: name, department and telephone.</summary>
    public string EXERINFO { get; set; }

    /// <summary>The salutation to the addressee.</summary>
    public string ACCOST { get; set; }

    /// <summary>Number and date of the linked document.</summary>
    public string REFNUMDATE { get; set; }

    /// <summary>Number and date of the linked document's correspondent letter.</summary>
    public string REFCRPNUMDATE { get; set; }
}

public class SignerInfo
{
    /// <summary>The department code (Due) of the signer.</summary>
    public string SIGNERDUE { get; set; }

    /// <summary>The signer's name.</summary>
    public string SIGNERNAME { get; set; }

    /// <summary>The signer's post.</summary>
    public string SIGNERPOST { get; set; }

    /// <summary>The date of the signature, when signed.</summary>
    public DateTime? SIGNDATE { get; set; }
}

public class AddrInfo
{
    /// <summary>The addressee's name.</summary>
    public string ADDRNAME { get; set; }

    /// <summary>The addressee's post.</summary>
    public string ADDRPOST { get; set; }

    /// <summary>The addressee's organisation or department.</summary>
    public string ADDRORG { get; set; }
}

public class CustomProperty
{
    public string Name { get; set; }

    public string Value { get; set; }
}

public class OtherBookmark
{
    public string Name { get; set; }

    public string Value { get; set; }
}

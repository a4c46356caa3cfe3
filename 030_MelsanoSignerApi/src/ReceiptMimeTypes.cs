using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Valid types of mime for generating a fiscal receipt.
/// </summary>
public enum ReceiptMimeTypes {
    /// <summary>
    /// PDF
    /// </summary>
    [Code("PDF")]
    Pdf = 0,
    /// <summary>
    /// XML
    /// </summary>
    [Code("XML")]
    Xml = 1
    // Members the site uses that this version lacked (appended).
}

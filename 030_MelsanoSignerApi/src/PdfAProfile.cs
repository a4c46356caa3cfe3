using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Specifies the PDF/A profile level to be applied to a document.
/// </summary>
public enum PdfAProfile {
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-1a</c>.
    /// </summary>
    [Code("1A")]
    PdfA1a,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-1b</c>.
    /// </summary>
    [Code("1B")]
    PdfA1b,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-2a</c>.
    /// </summary>
    [Code("2A")]
    PdfA2a,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-2b</c>.
    /// </summary>
    [Code("2B")]
    PdfA2b,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-2u</c>.
    /// </summary>
    [Code("2U")]
    PdfA2u,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-3a</c>.
    /// </summary>
    [Code("3A")]
    PdfA3a,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-3b</c>.
    /// </summary>
    [Code("3B")]
    PdfA3b,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-3u</c>.
    /// </summary>
    [Code("3U")]
    PdfA3u,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-4</c>.
    /// </summary>
    [Code("4")]
    PdfA4,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-4e</c>.
    /// </summary>
    [Code("4E")]
    PdfA4e,
    /// <summary>
    /// Profile assures document conversion to level <c>PDF/A-4f</c>.
    /// </summary>
    [Code("4F")]
    PdfA4f,
    // Members the site uses that this version lacked (appended).
    A1A,
    A1B,
    A2A,
    A2B,
    A2U,
    A3A,
    A3B,
    A3U,
    A4,
    Jpeg,
    Pdf
}

using Melsano.PdfService.Api;

namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Conversion applies to new envelopes only, using DefaultPdfAProfile, which defaults to PDF/A-1b.
/// </summary>
public class PdfConfig
{
    /// <summary>
    /// Whether the automatic PDF-A conversion is enabled and will apply to all new envelopes.
    /// </summary>
    public bool PdfAConversionEnabled { get; set; }
    
    /// <summary>
    /// The PDF-A profile that will be used for conversion if <see cref="PdfAConversionEnabled"/> is true.
    /// </summary>
    public PdfAProfiles DefaultPdfAProfile { get; set; } = PdfAProfiles.Pdfa_1b;
}

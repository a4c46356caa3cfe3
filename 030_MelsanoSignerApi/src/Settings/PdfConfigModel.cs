namespace Melsano.Signer.Api.Settings;

public class PdfConfigModel
{
    /// <summary>
    /// Defines if documents will be converted to PDFA during signature.
    /// </summary>
    /// <remarks>May increase signature time by 10 seconds, but can be reduced if using an internal HUB.</remarks>
    public bool PdfAConversionEnabled { get; set; }

    /// <summary>
    /// Nullable, so an unset profile stays null instead of taking the enum's zero value.
    /// </summary>
    public PdfAProfile? DefaultPdfAProfile { get; set; }
}

/*
 * Reports whether a PDF/A output blob was created, its id, and the detected profile.
 */
using Melsano.PdfService.Api;

namespace Melsano.Signer.Site.Services.Integrations.Pdfs.Models;

public class PdfAConversionResult
{
    public bool Converted { get; set; }
    public Guid? ConvertedBlobId { get; set; }
    public PdfAProfiles? PdfAProfile { get; set; }
}

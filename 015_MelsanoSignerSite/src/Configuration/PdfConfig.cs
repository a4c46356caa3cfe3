/*
 * Turns PDF/A conversion on, with PDF/A-3b as the default profile.
 */
using Melsano.PdfService.Api;

namespace Melsano.Signer.Site.Configuration
{
    public class PdfConfig
    {
        public bool PdfAConversionEnabled { get; set; }

        public PdfAProfiles DefaultPdfAProfile { get; set; } = PdfAProfiles.PdfA3b;
    }
}

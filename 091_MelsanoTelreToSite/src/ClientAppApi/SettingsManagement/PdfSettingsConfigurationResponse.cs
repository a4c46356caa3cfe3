/*
 * Returned by GET api/settings/pdf/configuration through BusinessService, holding non-nullable PDF
 * marking defaults: policy, watermark color and opacity, overlay opacity, QR code size and four
 * page margins.
 */
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    public class PdfSettingsConfigurationResponse
    {
        public PdfMarkingPolicies MarkingPolicy { get; set; }
        public string WatermarkBackgroundColor { get; set; }
        public double WatermarkBackgroundOpacity { get; set; }
        public double WhiteOverlayOpacity { get; set; }
        public double QRCodeSize { get; set; }
        /// <summary>
        /// The only nullable member, so this margin can be absent.
        /// </summary>
        public double? QRCodeMargin { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
    }
}

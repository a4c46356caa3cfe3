/*
 * Returns a subscription's PDF marking settings from GET and PUT api/settings/pdf via
 * ModelConverter.ToPdfSettingsModel, with nullable values and the watermark image as a FileModel.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Api;

namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    public class PdfSettingsResponse
    {
        public PdfMarkingPolicies? MarkingPolicy { get; set; }
        public string WatermarkBackgroundColor { get; set; }
        public double? WatermarkBackgroundOpacity { get; set; }
        public double? WhiteOverlayOpacity { get; set; }
        public double? QRCodeSize { get; set; }
        public double? QRCodeMargin { get; set; }
        public double? LeftMargin { get; set; }
        public double? TopMargin { get; set; }
        /// <summary>
        /// The outgoing file description; the request side takes an UploadModel instead.
        /// </summary>
        public FileModel WatermarkImage { get; set; }
    }
}

/*
 * Serves as the body of both PUT api/settings/pdf and POST api/settings/pdf/preview, so the same
 * validation guards saving and previewing. Null values pass every Range check.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Api;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    public class UpdatePdfSettingsRequest
    {
        public PdfMarkingPolicies? MarkingPolicy { get; set; }

        /// <summary>
        /// Requires a hash followed by exactly six hex digits, so #1A2b3C passes while #abc or
        /// 1A2B3C fails; a null color is accepted.
        /// </summary>
        [RegularExpression("^#[0-9a-fA-F]{6}$")]
        public string WatermarkBackgroundColor { get; set; }
        [Range(0, 1)]
        public double? WatermarkBackgroundOpacity { get; set; }
        [Range(0, 1)]
        public double? WhiteOverlayOpacity { get; set; }
        [Range(0, 5)]
        public double? QRCodeSize { get; set; }
        [Range(0, 10)]
        public double? QRCodeMargin { get; set; }
        [Range(0, 10)]
        public double? LeftMargin { get; set; }
        [Range(0, 10)]
        public double? TopMargin { get; set; }
        public UploadModel WatermarkImage { get; set; }
    }
}

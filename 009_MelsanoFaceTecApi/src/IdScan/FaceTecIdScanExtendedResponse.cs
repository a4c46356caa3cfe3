/*
 * Adds three string crop fields (back, front, face) to the ID-scan-only response.
 */
namespace Melsano.FaceTec.Api.IdScan {
    public class FaceTecIdScanExtendedResponse : FaceTecIdScanOnlyResponse {
        public string PhotoIDBackCrop { get; set; }
        public string PhotoIDFrontCrop { get; set; }
        public string PhotoIDFaceCrop { get; set; }
    }
}

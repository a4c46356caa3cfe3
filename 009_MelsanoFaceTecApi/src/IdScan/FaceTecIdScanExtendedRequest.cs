/*
 * Adds two boolean option flags to the inherited ID-scan-only request.
 */
namespace Melsano.FaceTec.Api.IdScan {
    public class FaceTecIdScanExtendedRequest : FaceTecIdScanOnlyRequest {
        public bool ExportPhotoIDCrops { get; set; }
        public bool SkipUserConfirmation { get; set; }
    }
}

/*
 * Holds the legacy response's FaceMap and audit trail images as Base64 strings.
 * LegacyFaceTecLiveness3dServerResponse.Update decodes them into bytes.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Legacy
{
    public class LegacyFaceTecLiveness3dServerStorageData
    {
        public string? FaceMap { get; set; }
        public string? AuditTrailImage { get; set; }
        public string? LowQualityAuditTrailImage { get; set; }
    }
}

/*
 * Data payload of liveness-type replies: the face map and audit trail images, held as strings.
 */
namespace Melsano.FaceTec.Engine
{
    public class FaceTecLiveness3dServerStorageData
    {
        public string? FaceMap { get; set; }

        public string? AuditTrailImage { get; set; }

        public string? LowQualityAuditTrailImage { get; set; }
    }
}

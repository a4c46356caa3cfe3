namespace Melsano.FaceTec.Api.Liveness
{
    /// <summary>
    /// Liveness 3d parameters class.
    /// </summary>
    public class FaceTecLiveness3dParameters
    {
        /// <summary>
        /// FaceScan property.
        /// </summary>
        public string FaceScan { get; set; }

        /// <summary>
        /// Audit trail image property.
        /// </summary>
        public string AuditTrailImage { get; set; }

        /// <summary>
        /// Low quality audit trail image property.
        /// </summary>
        public string LowQualityAuditTrailImage { get; set; }
    }
}

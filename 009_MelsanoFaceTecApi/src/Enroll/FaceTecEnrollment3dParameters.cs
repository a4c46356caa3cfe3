using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Api.Enroll
{
    /// <summary>
    /// Enroll 3D face scan parameters class.
    /// </summary>
    public class FaceTecEnrollment3dParameters : FaceTecLiveness3dParameters
    {
        /// <summary>
        /// External database reference property.
        /// </summary>
        public string ExternalDatabaseRefID { get; set; }

        /// <summary>
        /// Create enrollment 3d parameters from liveness 3d parameters.
        /// </summary>
        /// <param name="parameters">Liveness3d parameters.</param>
        /// <param name="externalDatabaseRefID">External database reference ID</param>
        public static FaceTecEnrollment3dParameters FromLiveness3dParameters(FaceTecLiveness3dParameters parameters, string externalDatabaseRefID)
        {
            // Any property added to FaceTecLiveness3dParameters must be copied here and in the
            // match factory, which repeats this list. A null parameters throws
            // NullReferenceException; externalDatabaseRefID is stored unchecked, even when null.
            return new FaceTecEnrollment3dParameters()
            {
                AuditTrailImage = parameters.AuditTrailImage,
                ExternalDatabaseRefID = externalDatabaseRefID,
                FaceScan = parameters.FaceScan,
                LowQualityAuditTrailImage = parameters.LowQualityAuditTrailImage
            };
        }
    }
}

using Melsano.FaceTec.Api.Enroll;
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Api.Match
{
    /// <summary>
    /// Match 3d to 3d parameters.
    /// </summary>
    public class FaceTecMatch3d3dParameters : FaceTecEnrollment3dParameters
    {
        /// <summary>
        /// Create match 3d to 3d parameters from liveness 3d parameters.
        /// </summary>
        /// <param name="parameters">Liveness3d parameters.</param>
        /// <param name="externalDatabaseRefID">External database reference ID</param>
        public static new FaceTecMatch3d3dParameters FromLiveness3dParameters(FaceTecLiveness3dParameters parameters, string externalDatabaseRefID)
        {
            // Static methods cannot be overridden, so this hides the base factory: a call through
            // FaceTecEnrollment3dParameters still returns the base type, never a match object.
            return new FaceTecMatch3d3dParameters()
            {
                AuditTrailImage = parameters.AuditTrailImage,
                ExternalDatabaseRefID = externalDatabaseRefID,
                FaceScan = parameters.FaceScan,
                LowQualityAuditTrailImage = parameters.LowQualityAuditTrailImage
            };
        }
    }
}

/*
 * Adds an external database reference to the liveness capture data, so one liveness capture can be
 * reused as enrollment input.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Api.Enroll
{
    public class Enrollment3dParameters : Liveness3dParameters
    {
        public string ExternalDatabaseRefID { get; set; }

        /// <summary>
        /// Copies the three capture fields by reference and adds the given ID; a null parameters
        /// argument throws NullReferenceException.
        /// </summary>
        public static Enrollment3dParameters FromLiveness3dParameters(Liveness3dParameters parameters, string externalDatabaseRefID)
        {
            return new Enrollment3dParameters
            {
                AuditTrailImage = parameters.AuditTrailImage,
                ExternalDatabaseRefID = externalDatabaseRefID,
                FaceScan = parameters.FaceScan,
                LowQualityAuditTrailImage = parameters.LowQualityAuditTrailImage
            };
        }
    }
}

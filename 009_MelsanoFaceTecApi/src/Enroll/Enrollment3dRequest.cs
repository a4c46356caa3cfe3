/*
 * Builds an enrollment request from a liveness request already received, carrying over the
 * session, the user agent and the capture data.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Api.Enroll
{
    public class Enrollment3dRequest : FaceTecBaseRequest
    {
        public string SessionID { get; set; }
        public Enrollment3dParameters Enrollment3dParameters { get; set; }

        /// <summary>
        /// SessionId is copied into the differently cased SessionID; a null request, or a null
        /// Liveness3dParameters, throws NullReferenceException while mapping.
        /// </summary>
        public static Enrollment3dRequest FromLiveness3dRequest(Liveness3dRequest request, string externalDatabaseRefID)
        {
            return new Enrollment3dRequest
            {
                SessionID = request.SessionId,
                FaceTecUserAgent = request.FaceTecUserAgent,
                Enrollment3dParameters = Enrollment3dParameters.FromLiveness3dParameters(request.Liveness3dParameters, externalDatabaseRefID)
            };
        }
    }
}

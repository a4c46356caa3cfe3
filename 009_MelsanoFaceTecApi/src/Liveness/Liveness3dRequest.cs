/*
 * Liveness request holding a session ID, the capture parameters and the inherited user agent;
 * Enrollment3dRequest is built from it.
 */
namespace Melsano.FaceTec.Api.Liveness
{
    public class Liveness3dRequest : FaceTecBaseRequest
    {
        public string SessionId { get; set; }
        public Liveness3dParameters Liveness3dParameters { get; set; }
    }
}

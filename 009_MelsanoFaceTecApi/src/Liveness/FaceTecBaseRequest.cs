/*
 * Base request type holding a user agent string, which FaceTecLiveness3DRequest inherits.
 */
namespace Melsano.FaceTec.Api.Liveness
{
    public class FaceTecBaseRequest
    {
        public string FaceTecUserAgent { get; set; }
    }
}

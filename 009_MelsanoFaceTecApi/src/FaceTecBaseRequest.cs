/*
 * Base for requests that carry the client's FaceTec user agent string.
 */
namespace Melsano.FaceTec.Api
{
    public class FaceTecBaseRequest
    {
        public string FaceTecUserAgent { get; set; }
    }
}

/*
 * Pairs two images with a minimum match level; it does not derive from FaceTecBaseRequest, so it
 * has no user agent.
 */
namespace Melsano.FaceTec.Api.Match
{
    public class Match2d2dRequest
    {
        public string Image0 { get; set; }
        public string Image1 { get; set; }
        public int MinMatchLevel { get; set; }
    }
}

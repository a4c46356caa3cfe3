/*
 * Response carrying a session token string alongside a success flag.
 */
namespace Melsano.FaceTec.Api.Liveness
{
    public class FaceTecSessionTokenResponse
    {
        public string SessionToken { get; set; }
        public bool Success { get; set; }
    }
}

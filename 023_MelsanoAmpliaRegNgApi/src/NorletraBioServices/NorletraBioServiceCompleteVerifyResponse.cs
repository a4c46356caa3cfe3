/*
 * Failable result of completing verification, carrying a token string.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraBioServices
{
    public class NorletraBioServiceCompleteVerifyResponse : FailableResponse<NorletraBioServiceCompleteVerifyFailures>
    {
        public string Token { get; set; }
    }
}

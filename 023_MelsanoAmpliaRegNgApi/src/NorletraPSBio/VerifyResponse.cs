/*
 * Verification outcome with its result value and a Tcn string.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class VerifyResponse
    {
        public VerifyResults Result { get; set; }

        public string Tcn { get; set; }
    }
}

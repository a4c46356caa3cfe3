/*
 * Failable start result giving a state string and the body part type to verify.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;

namespace Melsano.AmpliaRegNg.Api.NorletraBioServices
{
    public class NorletraBioServiceStartVerifyResponse: FailableResponse<NorletraBioServiceStartVerifyFailures>
    {
        public string State { get; set; }

        public BodyPartTypes BodyPart { get; set; }
    }
}

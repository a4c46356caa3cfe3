/*
 * Completes a biometric verification. It carries a state string, as the start response returns,
 * and one captured body part.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;

namespace Melsano.AmpliaRegNg.Api.NorletraBioServices
{
    public class NorletraBioServiceCompleteVerifyRequest
    {
        public string State { get; set; }

        public BodyPartData Biometric { get; set; }
    }
}

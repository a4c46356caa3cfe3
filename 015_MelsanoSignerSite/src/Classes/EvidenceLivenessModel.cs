/*
 * Pairs a FaceTec 3D liveness face scan with the provider's response, so that both can be stored
 * together as signature evidence.
 */
using Melsano.FaceTec.Api.Liveness;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes
{
    public class EvidenceLivenessModel
    {
        public FaceTecLiveness3DParameters FaceScan { get; set; }
        public FaceTecLiveness3DResponse LivenessResponse { get; set; }

    }
}

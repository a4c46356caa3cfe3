/*
 * Wraps a 3D liveness request together with an evidences ticket string.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignatureLiveness3dRequest
    {
        public Liveness3dRequest Liveness3dRequest { get; set; }

        public string EvidencesTicket { get; set; }
    }
}

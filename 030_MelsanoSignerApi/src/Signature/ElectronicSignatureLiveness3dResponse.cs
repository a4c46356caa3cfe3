/*
 * Wraps a 3D liveness response together with an evidences ticket string.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignatureLiveness3dResponse
    {
        public Liveness3dResponse Liveness3dResponse { get; set; }

        public string EvidencesTicket { get; set; }
    }
}

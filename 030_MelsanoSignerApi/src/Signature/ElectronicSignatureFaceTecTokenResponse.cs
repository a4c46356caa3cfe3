/*
 * Returns the inherited FaceTec session token fields plus an evidences ticket string.
 */
using Melsano.FaceTec.Api.SessionToken;

namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignatureFaceTecTokenResponse : FaceTecSessionTokenResponse
    {
        public string EvidencesTicket { get; set; }
    }
}

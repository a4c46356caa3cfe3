/*
 * Pairs an ID-scan-only response with an evidences ticket string in one result.
 */
using Melsano.FaceTec.Api.IdScan;

namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignatureIdScanResponse
    {
        public IdScanOnlyResponse IdScanResponse { get; set; }

        public string EvidencesTicket { get; set; }
    }
}

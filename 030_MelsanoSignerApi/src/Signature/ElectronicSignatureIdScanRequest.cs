/*
 * Pairs an ID-scan-only request with an evidences ticket string in one body.
 */
using Melsano.FaceTec.Api.IdScan;

namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignatureIdScanRequest
    {
        public IdScanOnlyRequest IdScanRequest { get; set; }

        public string EvidencesTicket { get; set; }
    }
}

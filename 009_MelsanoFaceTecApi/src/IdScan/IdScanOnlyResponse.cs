/*
 * ID-only scan result: a result blob, document data and a completion flag.
 */
namespace Melsano.FaceTec.Api.IdScan
{
    public class IdScanOnlyResponse : FaceTecBaseResponse
    {
        public string ScanResultBlob { get; set; }
        public string DocumentData { get; set; }
        public bool IsCompletelyDone { get; set; }
    }
}

/*
 * Adds a byte-array scan result blob and a completion flag to the attempt response.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;

public class FaceTecIdScanClientResponse : FaceTecAttemptResponse
{
    public byte[] ScanResultBlob { get; set; }
    public bool IsCompletelyDone { get; set; }
}

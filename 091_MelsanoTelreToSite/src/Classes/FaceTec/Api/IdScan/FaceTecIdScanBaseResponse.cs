/*
 * Holds the ID-scan result fields shared by the ID-only response and the 3D-to-2D match response.
 * It adds the document data as a string, a flag for finishing without a matching OCR template, and
 * crop and tamper-evidence images as byte arrays. These sit on top of the result blob and
 * completion flag that come from the client response.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;

public class FaceTecIdScanBaseResponse : FaceTecIdScanClientResponse
{
    public string DocumentData { get; set; }
    public bool DidCompleteIDScanWithoutMatchingOCRTemplate { get; set; }
    public byte[] PhotoIDBackCrop { get; set; }
    public byte[] PhotoIDFrontCrop { get; set; }
    public byte[] PhotoIDFaceCrop { get; set; }
    public byte[] PhotoIDPrimarySignatureCrop { get; set; }
    public byte[] PhotoIDSecondarySignatureCrop { get; set; }
    public byte[] ExtractedNFCImage { get; set; }
    public byte[] PhotoIDTamperingEvidenceFrontImage { get; set; }
    public byte[] PhotoIDTamperingEvidenceBackImage { get; set; }
    
    /// <summary>
    /// These three fields are typed as object, so they accept whatever value deserialization
    /// assigns, with no fixed structure enforced here.
    /// </summary>
    public object BarcodeData { get; set; }
    
    public object AutoExtractedOCRData { get; set; }
        
    public object UserConfirmedExtractedData { get; set; }
}

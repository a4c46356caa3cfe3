/*
 * The ID-scan responses form one inheritance chain. The client response adds a scan result blob
 * and a completion flag to the attempt response. The base response adds document data, image crops
 * and barcode or OCR results. The ID-only response then adds the outcomes of the security checks.
 */
namespace Melsano.FaceTec.Api.IdScan;

public class FaceTecIdScanClientResponse : FaceTecAttemptResponse
{
    public byte[] ScanResultBlob { get; set; }
    public bool IsCompletelyDone { get; set; }
}

public class FaceTecIdScanBaseResponse : FaceTecIdScanClientResponse
{
    public string? DocumentData { get; set; }
    public bool DidCompleteIDScanWithoutMatchingOCRTemplate { get; set; }
    public byte[]? PhotoIDBackCrop { get; set; }
    public byte[]? PhotoIDFrontCrop { get; set; }
    public byte[]? PhotoIDFaceCrop { get; set; }
    public byte[]? PhotoIDPrimarySignatureCrop { get; set; }
    public byte[]? PhotoIDSecondarySignatureCrop { get; set; }
    public byte[]? ExtractedNFCImage { get; set; }
    public byte[]? PhotoIDTamperingEvidenceFrontImage { get; set; }
    public byte[]? PhotoIDTamperingEvidenceBackImage { get; set; }
    /// <summary>
    /// Barcode, OCR and user-confirmed data are typed as object, so no fixed shape is enforced on
    /// them.
    /// </summary>
    public object? BarcodeData { get; set; }
    public object? AutoExtractedOCRData { get; set; }
    public object? UserConfirmedExtractedData { get; set; }
}

public class FaceTecIdScanOnlyResponse : FaceTecIdScanBaseResponse
{
    public FaceTecIdScanSecurityChecks? IdScanSecurityChecks { get; set; }
}

public class FaceTecIdScanSecurityChecks
{
    public bool ReplayCheckSucceeded { get; set; }
    public bool SessionTokenCheckSucceeded { get; set; }
    public bool FrontAuditTrailVerificationCheckSucceeded { get; set; }
    public bool BackAuditTrailVerificationCheckSucceeded { get; set; }
}

namespace Melsano.TelreTo.Site.Services.FaceTec;

public static class FaceTecContentTypes
{
    // this will be a JPEG encoded buffer
    public static readonly string FaceTecLivenessAuditTrailImageContentType = "image/jpeg";

    /// <summary>
    /// ID scan images use the same JPEG content type as audit trail images.
    /// </summary>
    public static readonly string FaceTecIdScanImagesContentType = "image/jpeg";
}

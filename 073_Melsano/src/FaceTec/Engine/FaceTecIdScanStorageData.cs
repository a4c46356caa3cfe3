/*
 * Shapes the Data payload of an ID scan server response: template identification, OCR output of
 * open structure, and the scan and image fields held as strings.
 */
namespace Melsano.FaceTec.Engine
{
    public class FaceTecIdScanTemplateInfo
    {
        public string? TemplateName { get; set; }

        public string? TemplateType { get; set; }
    }

    public class FaceTecIdScanStorageData
    {
        /// <summary>
        /// Typed as object, so its structure is whatever the deserializer produces, and callers
        /// must inspect it at runtime.
        /// </summary>
        public object? AutoExtractedOCRData { get; set; }

        public FaceTecIdScanTemplateInfo? TemplateInfo { get; set; }

        public string? IdScan { get; set; }

        public string? IdScanFrontImage { get; set; }

        public string? IdScanBackImage { get; set; }

        public string? PhotoIDBackCrop { get; set; }

        public string? PhotoIDFrontCrop { get; set; }

        public string? PhotoIDFaceCrop { get; set; }

        public string? PhotoIDPrimarySignatureCrop { get; set; }

        public string? PhotoIDSecondarySignatureCrop { get; set; }

        public string? ExtractedNFCImage { get; set; }

        public string? PhotoIDTamperingEvidenceFrontImage { get; set; }

        public string? PhotoIDTamperingEvidenceBackImage { get; set; }
    }
}

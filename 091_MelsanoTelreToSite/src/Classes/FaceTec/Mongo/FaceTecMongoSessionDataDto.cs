/*
 * Stored scan payload for a Mongo session record. It holds the face map, the audit images, the
 * original face scan, the ID scan inputs, the crops and the tamper images, all typed as strings.
 * The OCR data sets use BsonDocument, and the template info uses FaceTecIdScanTemplateInfo.
 */
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using MongoDB.Bson;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Mongo;

public class FaceTecMongoSessionDataDto
{
    public string FaceMap { get; set; }
    public string AuditTrailImage { get; set; }
    public string LowQualityAuditTrailImage { get; set; }
    public string OriginalFaceScan { get; set; }
    public string IdScan { get; set; }
    public string IdScanFrontImage { get; set; }
    public string IdScanBackImage { get; set; }
    public string PhotoIDBackCrop { get; set; }
    public string PhotoIDFrontCrop { get; set; }
    public string PhotoIDFaceCrop { get; set; }
    public string PhotoIDPrimarySignatureCrop { get; set; }
    public string PhotoIDSecondarySignatureCrop { get; set; }
    public string ExtractedNFCImage { get; set; }
    
    /// <summary>
    /// Typed as BsonDocument where the API response uses object, so the extracted data is kept as a
    /// document inside the record.
    /// </summary>
    public BsonDocument AutoExtractedOCRData { get; set; }
    public BsonDocument UserConfirmedExtractedData { get; set; }
    public FaceTecIdScanTemplateInfo TemplateInfo { get; set; }
    
    public string PhotoIDTamperingEvidenceFrontImage { get; set; }
    public string PhotoIDTamperingEvidenceBackImage { get; set; }
}

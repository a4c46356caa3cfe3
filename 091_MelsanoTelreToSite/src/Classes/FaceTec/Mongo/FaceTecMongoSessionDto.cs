/*
 * Describes one FaceTec session record in MongoDB, with face-scan and ID-scan outcomes side by
 * side in a single class. It holds status flags, call and server metadata, the payload in Data,
 * the match level, both security check sets, and many optional results. Most outcome fields are
 * nullable, so any of them can be missing from a stored record and read back as null instead of a
 * default.
 */
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using FaceTecIdScanSecurityChecks = Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan.FaceTecIdScanSecurityChecks;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Mongo;

/// <summary>
/// When deserializing, stored fields that have no matching property are skipped instead of raising
/// an error, so documents with extra fields still load.
/// </summary>
[BsonIgnoreExtraElements]
public class FaceTecMongoSessionDto
{
    /// <summary>
    /// Maps Id to the document's _id key.
    /// </summary>
    [BsonId] 
    public ObjectId Id { get; set; }
    public bool Success { get; set; }
    public bool WasProcessed { get; set; }
    public bool Error { get; set; }
    public bool? DidCompleteIDScanWithUnexpectedMedia { get; set; }
    public FaceTecCallData CallData { get; set; }
    public FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
    public FaceTecServerInfo ServerInfo { get; set; }
    public FaceTecMongoSessionDataDto Data { get; set; }
    public string ExternalDatabaseRefID { get; set; }
    public int? MatchLevel { get; set; }
    public ObjectId? EnrollmentSession { get; set; }
    public FaceTecFaceScanSecurityChecks FaceScanSecurityChecks { get; set; }
    /// <summary>
    /// Fields ending in EnumInt hold enum values as nullable integers, so a missing value stays
    /// null and is not read as 0.
    /// </summary>
    public int? RetryScreenEnumInt { get; set; }
    public int? PlatformTypeEnumInt { get; set; }
    public string DeviceSDKVersion { get; set; }
    public string ScanResultBlob { get; set; }
    public int? AgeV2GroupEnumInt { get; set; }
    public int? AgeEstimateGroupEnumInt { get; set; }
    public int? AgeEstimateGroupV2EnumInt { get; set; }
    
    public int? FullIDStatusEnumInt { get; set; }
    public int? DigitalIDSpoofStatusEnumInt { get; set; }
    public int? NfcStatusEnumInt { get; set; }
    public int? NfcAuthenticationStatusEnumInt { get; set; }
    public int? BarcodeStatusEnumInt { get; set; }
    public int? MrzStatusEnumInt { get; set; }
    public int? FaceOnDocumentStatusEnumInt { get; set; }
    public int? TextOnDocumentStatusEnumInt { get; set; }
    public int? WatermarkAndHologramStatusEnumInt { get; set; }
    
    public bool? IsCompletelyDone { get; set; }
    public bool? IsIDScanIncomplete { get; set; }
    public bool? IsReadyForUserConfirmation { get; set; }
    
    public bool? DidCompleteIDScanWithoutMatchingOCRTemplate { get; set; }
    public bool? DidMatchIDScanToOCRTemplate { get; set; }
    public bool? ScannedIDPhotoFaceFoundWithMinimumQuality { get; set; }
    public bool? UnexpectedMediaEncounteredAtLeastOnce { get; set; }
    public int? PhotoIDNextStepEnumInt { get; set; }
    /// <summary>
    /// Through the using alias this resolves to the Api.IdScan type, the same type the extension
    /// methods produce.
    /// </summary>
    public FaceTecIdScanSecurityChecks IdScanSecurityChecks { get; set; }
    public int? IdScanAgeV2GroupEnumInt { get; set; }
    public string IdScanSessionId { get; set; }
    
    public int? IdScanAgeEstimateGroupEnumInt { get; set; }
    
    public int? IdScanAgeEstimateGroupV2EnumInt { get; set; }
    public string DocumentData { get; set; }
}

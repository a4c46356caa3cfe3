/*
 * ID-scan failure reasons for video identification, each with an eight-character code attribute.
 * Values start at 1 with none at 0, so the default value matches no named failure.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes;

public enum VideoIdentificationIdScanFailures
{
    [Code("INV_DEXP")]
    InvalidDateOfExpiration = 1,
    
    [Code("INV_CNTY")]
    InvalidCountry = 2,
    
    [Code("INS_MTCH")]
    InsufficientMatchLevel = 3,
    
    [Code("UNS_TYPE")]
    UnexpectedDocumentType = 4,
    
    [Code("UNS_IDNM")]
    UnexpectedIdNumber = 5,
    
    [Code("UNS_IDMD")]
    UnexpectedMedia = 6,
    
    [Code("OCR_MISM")]
    MismatchOcrTemplate = 7,
    
    [Code("INC_SPOF")]
    InconclusiveSpoof = 8,
    
    [Code("IDS_FAIL")]
    IdScanSessionFailed = 9
}

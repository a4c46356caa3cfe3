using Melsano.DataAnnotations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Kept so (and only used to) deserialize legacy VI entry data from DB.
    /// </summary>
    [Obsolete]
    [SuppressMessage("Usage", "CA2291:Do not use obsolete type or member", Justification = "<Pending>")]
    public enum LegacyVideoIdentificationIdScanFailures
    {
        /// <summary>
        /// Failure: The ID document date of expiration is older than the minimum allowed date.
        /// </summary>
        [Code("INV_DEXP")]
        InvalidDateOfExpiration = 1,
        /// <summary>
        /// Failure: The ID document issuing country is not related to Brazil.
        /// </summary>
        [Code("INV_CNTY")]
        InvalidCountry = 2,
        /// <summary>
        /// Failure: The ID face photo match level could not be determined or is below the minimum allowed level.
        /// </summary>
        [Code("INS_MTCH")]
        InsufficientMatchLevel = 3, 
        /// <summary>
        /// Failure: The ID document type was expected to be VI's require ID document type ({0}) but was {1}.
        /// </summary>
        [Code("UNS_TYPE")]
        UnexpectedDocumentType = 4,
        /// <summary>
        /// Failure: The expect expected ID number in the ID document was expected to be {0} but was {1}.
        /// </summary>
        [Code("UNS_IDNM")]
        UnexpectedIdNumber = 5,
        /// <summary>
        /// Failure: The ID scan found an unexpected media type.
        /// </summary>
        [Code("UNS_IDMD")]
        UnexpectedMedia = 6,
        /// <summary>
        /// Failure: The ID document type of the original scanned document sides mismatched with the expected one.
        /// </summary>
        [Code("OCR_MISM")]
        MismatchOcrTemplate = 7,
        /// <summary>
        /// Failure: The ID scan spoofing evaluation could not be completed conclusively.
        /// </summary>
        [Code("INC_SPOF")]
        InconclusiveSpoof = 8,
        /// <summary>
        /// Failure: VI was aborted because the ID scan has failed.
        /// </summary>
        [Code("IDS_FAIL")]
        IdScanSessionFailed = 9
    }
}

using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Certificate order decline reasons
    /// </summary>
    public enum OrderDeclineReasons
    {
        /// <summary>
        /// Data does not correspond to the holder's data
        /// </summary>
        [Code("SUB_DT_CHG")]
        SubjectDataChanged = 1,
        /// <summary>
        /// Key generation failed
        /// </summary>
        [Code("KEYGEN_ERR")]
        KeyGenFailed = 2,
        /// <summary>
        /// Documents were expired
        /// </summary>
        [Code("EXP_DOCS")]
        ExpiredDocuments = 3,
        /// <summary>
        /// Validated data doesn't match the official documents for certificate issuance
        /// </summary>
        [Code("OFDOC_MISM")]
        OfficialDocumentsMismatch = 4,
        /// <summary>
        /// The ad hoc query is not related to the certificate country or is sensitive
        /// </summary>
        [Code("EXTEMP_QRY")]
        ExtemporaneousQuery = 5,
        /// <summary>
        /// BioPS - Fraud
        /// </summary>
        [Code("BPSBIO_FRD")]
        NorletraPSBioFraud = 6,
        /// <summary>
        /// BioPS - Fingerprint deleted for registration
        /// </summary>
        [Code("BPSBIO_DEL")]
        NorletraPSBioDeleted = 7,
        /// <summary>
        /// BioPS - Signature certificate biometric video conference enrollment
        /// </summary>
        [Code("BPSBIO_VCE")]
        NorletraPSBioVideoconferenceEnroll = 8,
        /// <summary>
        /// Internal audit - Irregular issuance
        /// </summary>
        [Code("INT_AUD_IE")]
        InternalAuditIrregularIssuance = 9,
        /// <summary>
        /// Other
        /// </summary>
        [Code("OTH")]
        Other = 100,
        // Members the site (006) uses.
        [Code("INV_PS_BIO_ENR_WIT_CNH")] InvalidPSBioEnrollmentWithoutCnh = 101,
        [Code("IDE_CRO_ERR_NOT_FIX")] IdentityCrossingErrorNotFixed = 102,
        [Code("PS_BIO_IDE_CRO_ERR")] PSBioIdentityCrossingError = 103,
    }
}

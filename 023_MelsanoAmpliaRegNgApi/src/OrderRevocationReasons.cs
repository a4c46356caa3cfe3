using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Certificate order revocation reasons
    /// </summary>
    public enum OrderRevocationReasons
    {
        /// <summary>
        /// Requested by certificate holder
        /// </summary>
        [Code("REQ_BY_SUB")]
        RequestedBySubject = 1,
        /// <summary>
        /// Violation or improper use of the token
        /// </summary>
        [Code("VIOLATION")]
        ViolationOrImproperUse = 2,
        /// <summary>
        /// Court order
        /// </summary>
        [Code("JUD_ORDER")]
        JudicialOrder = 3,
        /// <summary>
        /// Death or extinction of the holder
        /// </summary>
        [Code("DEATH_EXT")]
        DeathOrExtinction = 4,
        /// <summary>
        /// Cessation of activity
        /// </summary>
        [Code("ACTIV_CESS")]
        ActivityCessation = 5,
        /// <summary>
        /// Discovery of falsity or inaccuracy of data
        /// </summary>
        [Code("FALSITY")]
        DiscoveryOfFalsityOrInaccuracyOfData = 6,
        /// <summary>
        /// BioPS - Fraud
        /// </summary>
        [Code("BPSBIO_FRD")]
        NorletraPSBioFraud = 7,
        /// <summary>
        /// BioPS - Fingerprint deleted for registration
        /// </summary>
        [Code("BPSBIO_DEL")]
        NorletraPSBioDeleted = 8,
        /// <summary>
        /// Internal audit - Irregular issuance
        /// </summary>
        [Code("INT_AUD_IE")]
        InternalAuditIrregularIssuance = 9,
        /// <summary>
        /// Revoked by the certificate holder
        /// </summary>
        [Code("REV_BY_SUB")]
        RevokedBySubject = 10,
        /// <summary>
        /// Other
        /// </summary>
        [Code("OTH")]
        Other = 100,
        // Members the site (006) uses.
        [Code("IDE_CRO_ERR_NOT_FIX")] IdentityCrossingErrorNotFixed = 101,
        [Code("PS_BIO_IDE_CRO_ERR")] PSBioIdentityCrossingError = 102,
    }
}

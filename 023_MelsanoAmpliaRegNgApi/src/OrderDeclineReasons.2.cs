/*
 * Reasons for declining an order, each tagged with a Code string; values run 1 to 9, and Other is
 * set apart at 100.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrderDeclineReasons
    {
        [Melsano.DataAnnotations.Code("SUB_DT_CHG")]
        SubjectDataChanged = 1,
        [Melsano.DataAnnotations.Code("KEYGEN_ERR")]
        KeyGenFailed,
        [Melsano.DataAnnotations.Code("EXP_DOCS")]
        ExpiredDocuments,
        [Melsano.DataAnnotations.Code("OFDOC_MISM")]
        OfficialDocumentsMismatch,
        [Melsano.DataAnnotations.Code("EXTEMP_QRY")]
        ExtemporaneousQuery,
        /// <summary>
        /// These three NorletraPSBio codes, and INT_AUD_IE, match the codes of the same-named members in
        /// OrderRevocationReasons.
        /// </summary>
        [Melsano.DataAnnotations.Code("BPSBIO_FRD")]
        NorletraPSBioFraud,
        /// <summary>
        /// Shared codes carry different integers in the two enums: BPSBIO_FRD is 6 here and 7 in
        /// the revocation reasons, BPSBIO_DEL 7 here and 8 there, so only the code string lines up.
        /// </summary>
        [Melsano.DataAnnotations.Code("BPSBIO_DEL")]
        NorletraPSBioDeleted,
        [Melsano.DataAnnotations.Code("BPSBIO_VCE")]
        NorletraPSBioVideoconferenceEnroll,
        [Melsano.DataAnnotations.Code("INT_AUD_IE")]
        InternalAuditIrregularIssuance,
        [Melsano.DataAnnotations.Code("OTH")]
        Other = 100
    }
}

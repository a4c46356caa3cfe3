/*
 * Revocation reasons with Code strings, numbered 1 to 9 plus Other at 100.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrderRevocationReasons
    {
        [Melsano.DataAnnotations.Code("REQ_BY_SUB")]
        RequestedBySubject = 1,
        [Melsano.DataAnnotations.Code("VIOLATION")]
        ViolationOrImproperUse,
        [Melsano.DataAnnotations.Code("JUD_ORDER")]
        JudicialOrder,
        [Melsano.DataAnnotations.Code("DEATH_EXT")]
        DeathOrExtinction,
        [Melsano.DataAnnotations.Code("ACTIV_CESS")]
        ActivityCessation,
        [Melsano.DataAnnotations.Code("FALSITY")]
        DiscoveryOfFalsityOrInaccuracyOfData,
        /// <summary>
        /// The BPSBIO_FRD member is 7 and the BPSBIO_DEL member 8 here, and INT_AUD_IE is 9; the
        /// decline reasons use the same codes, but the first two sit one lower there.
        /// </summary>
        [Melsano.DataAnnotations.Code("BPSBIO_FRD")]
        NorletraPSBioFraud,
        [Melsano.DataAnnotations.Code("BPSBIO_DEL")]
        NorletraPSBioDeleted,
        [Melsano.DataAnnotations.Code("INT_AUD_IE")]
        InternalAuditIrregularIssuance,
        [Melsano.DataAnnotations.Code("OTH")]
        Other = 100,
    }
}

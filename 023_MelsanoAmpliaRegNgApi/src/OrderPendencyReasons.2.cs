/*
 * Reasons an order is left pending, each with a Code string; DataMismatch through RedoSaf are 1 to
 * 5, and Other is 100 with code OTH.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrderPendencyReasons
    {
        [Melsano.DataAnnotations.Code("DATA_MISM")]
        DataMismatch = 1,
        [Melsano.DataAnnotations.Code("TYPO")]
        TypingError,
        [Melsano.DataAnnotations.Code("BAD_FILES")]
        BadFiles,
        [Melsano.DataAnnotations.Code("NORLETRA_FSUS")]
        NorletraPSBioFraudSuspected,
        [Melsano.DataAnnotations.Code("R_SAF")]
        RedoSaf,
        [Melsano.DataAnnotations.Code("OTH")]
        Other = 100
    }
}

/*
 * Session states, each paired with a one-letter code. Cancelled maps to X rather than to its
 * initial letter.
 */
namespace Melsano.Signer.Api.Telrivik
{    
    public enum TelrivikSessionStatus
    {
        [DataAnnotations.Code("A")]
        Active,

        [DataAnnotations.Code("C")]
        Completed,

        [DataAnnotations.Code("F")]
        Failed,

        [DataAnnotations.Code("X")]
        Cancelled,

        [DataAnnotations.Code("P")]
        Pending,
    }
}

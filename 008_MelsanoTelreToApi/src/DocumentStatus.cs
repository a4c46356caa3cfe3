using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Single-letter codes; values after PendingSignature count up from 1.
    /// </summary>
    public enum DocumentStatus
    {
        [CodeAttribute("P")]
        PendingSignature = 1,

        [CodeAttribute("R")]
        Processing,

        [CodeAttribute("C")]
        Completed,

        [CodeAttribute("E")]
        ProcessingError,

        // Names another version of the site gives the same states (same codes, so either name
        // encodes alike): a signature not yet signed is pending and available to sign.
        [CodeAttribute("P")]
        Pending = PendingSignature,
        [CodeAttribute("P")]
        Available = PendingSignature,
        [CodeAttribute("C")]
        Complete = Completed,
    }
}

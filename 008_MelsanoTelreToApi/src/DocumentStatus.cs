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
        ProcessingError
    }
}

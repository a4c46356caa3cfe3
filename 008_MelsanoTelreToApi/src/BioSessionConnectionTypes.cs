using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Explicit numbers from 1; the trailing comma is allowed.
    /// </summary>
    public enum BioSessionConnectionTypes
    {
        [CodeAttribute("WID")]
        Widget = 1,
        [CodeAttribute("URL")]
        SessionUrl = 2,
        [CodeAttribute("AUX")]
        Auxiliary = 3,
    }
}

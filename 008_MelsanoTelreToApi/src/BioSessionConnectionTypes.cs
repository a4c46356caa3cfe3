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

        // Names another version of the site gives (aliases keep the code of the value they name; new
        // values continue the numbering, with three-letter codes as the connection's type column holds).
        [CodeAttribute("WID")]
        IFrame = Widget,
        [CodeAttribute("MRS")]
        MainRest = 4,
        [CodeAttribute("MSR")]
        MainSignalR = 5,
    }
}

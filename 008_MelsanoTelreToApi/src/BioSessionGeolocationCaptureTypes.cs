/*
 * How geolocation capture is demanded; Disabled is 0, so a default value means disabled, and the
 * rest run 1 to 3.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    public enum BioSessionGeolocationCaptureTypes
    {
        [CodeAttribute("NON")]
        Disabled = 0,
        [CodeAttribute("REQ")]
        Required,
        [CodeAttribute("OPT")]
        Optional,
        [CodeAttribute("BEF")]
        BestEffort
    }
}

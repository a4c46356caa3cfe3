/*
 * Where geolocation is collected; CollectOnCaptureDevice is 1, CollectOnAllDevices implicitly 2,
 * and 0 names no policy.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    public enum BioSessionGeolocationCapturePolicies
    {
        [CodeAttribute("CDV")]
        CollectOnCaptureDevice = 1,
        [CodeAttribute("ADV")]
        CollectOnAllDevices
    }
}

/*
 * Whether watermarks and holograms were detected, not detected, or unavailable.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10WatermarkAndHologramStatus
    {
        DETECTED = 1,
        WAS_NOT_DETECTED = 2,
        NOT_AVAILABLE = 3
    }
}

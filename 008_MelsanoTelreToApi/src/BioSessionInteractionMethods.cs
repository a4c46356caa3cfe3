using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// No explicit numbers: Widget is 0, so a default value reads as Widget.
    /// </summary>
    public enum BioSessionInteractionMethods
    {
        [CodeAttribute("WIDGET")]
        Widget,
        [CodeAttribute("SESN_URL")]
        SessionUrl,
        [CodeAttribute("FT_PROXY")]
        FaceTecProxy,
        [CodeAttribute("API_ONLY")]
        ApiOnly
    }
}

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
        ApiOnly,

        // Names another version of the site gives (aliases keep the code of the value they name; new
        // values continue the numbering).
        [CodeAttribute("WIDGET")]
        TrustedOrigin = Widget,
        [CodeAttribute("SESN_URL")]
        ReturnUrl = SessionUrl,
        [CodeAttribute("SESN_URL")]
        PageRedirection = SessionUrl,
        [CodeAttribute("FT_PROXY")]
        FaceTecCustomized = FaceTecProxy,
        [CodeAttribute("API_ONLY")]
        ApiPublicMethod = ApiOnly,
        [CodeAttribute("API_ONLY")]
        Programmatic2d = ApiOnly,
        [CodeAttribute("API_ONLY")]
        Rest = ApiOnly,
        [CodeAttribute("USR_AGNT")]
        UserAgent = 4,
    }
}

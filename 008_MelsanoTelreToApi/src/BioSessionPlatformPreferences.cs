using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// RequireMobile is stricter than PreferMobile.
    /// </summary>
    public enum BioSessionPlatformPreferences
    {
        [CodeAttribute("ANY")]
        NoPreference = 1,
        [CodeAttribute("PFM")]
        PreferMobile = 2,
        [CodeAttribute("RQM")]
        RequireMobile = 3,

        // Names another version of the site gives (aliases keep the code of the value they name; new
        // values continue the numbering).
        [CodeAttribute("ANY")]
        NotApplicable = NoPreference,
        [CodeAttribute("PFM")]
        Mobile = PreferMobile,
        [CodeAttribute("DSK")]
        Desktop = 4,
        [CodeAttribute("NTV")]
        Native = 5,
        [CodeAttribute("WEB")]
        Web = 6,
    }
}

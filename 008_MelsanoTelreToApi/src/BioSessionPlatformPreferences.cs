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
        RequireMobile = 3
    }
}

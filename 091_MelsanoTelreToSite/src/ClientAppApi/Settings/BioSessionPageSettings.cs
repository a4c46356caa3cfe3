/*
 * Describes the bio session page: whether a logo shows, and which texts appear on its landing,
 * prefer-mobile and require-mobile steps. Each step's texts are a title, a list of body messages
 * and two button labels, all built from dynamic localized messages.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Settings
{
    public class BioSessionPageSettings
    {
        public bool ShowLogo { get; set; }

        public BioSessionMessageSettings Messages { get; set; }
    }

    public class BioSessionMessageSettings
    {
        public bool ShowLandingStep { get; set; }

        /// <summary>
        /// A set, so each language appears at most once.
        /// </summary>
        public HashSet<string> Languages { get; set; }

        public Dictionary<string, BioSessionStepMessages> LandingStep { get; set; }

        public BioSessionStepMessages PreferMobileStep { get; set; }

        public BioSessionStepMessages RequireMobileStep { get; set; }
    }


    /// <summary>
    /// The messages that one step of the page shows.
    /// </summary>
    public class BioSessionStepMessages {
        public Classes.DynamicI18nMessage Title { get; set; }
        public List<Classes.DynamicI18nMessage> Messages { get; set; }
        public Classes.DynamicI18nMessage CancelButton { get; set; }
        public Classes.DynamicI18nMessage ContinueButton { get; set; }
    }
}

/*
 * Settings for one information page: a localized title, an ordered list of messages, and localized
 * texts for the cancel and continue buttons. The initial page variant adds an Enabled switch.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes.Bio.Settings
{
    public class BioSessionInformationPageSettings
    {
        public DynamicI18nMessage Title { get; set; }
        public List<BioSessionInformationMessage> Messages { get; set; }
        public DynamicI18nMessage CancelButtonText { get; set; }
        public DynamicI18nMessage ContinueButtonText { get; set; }
    }

    public class BioSessionInitialPageSettings : BioSessionInformationPageSettings
    {
        public bool Enabled { get; set; }
    }
}

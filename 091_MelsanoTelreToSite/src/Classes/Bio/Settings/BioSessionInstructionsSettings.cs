/*
 * Groups the instruction pages of a bio session: an initial page that can be enabled, pages that
 * prefer or require a mobile device, and a list of language strings.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes.Bio.Settings
{
    public class BioSessionInstructionsSettings
    {
        public List<string> Languages { get; set; }
        public BioSessionInitialPageSettings InitialPageSettings { get; set; }
        public BioSessionInformationPageSettings PreferMobilePageSettings { get; set; }
        public BioSessionInformationPageSettings RequireMobilePageSettings { get; set; }
    }
}

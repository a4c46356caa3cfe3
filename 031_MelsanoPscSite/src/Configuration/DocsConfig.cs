using System.Collections.Generic;
using Melsano.Psc.Api;

namespace Melsano.Psc.Site.Configuration
{
    public class DocsConfig
    {
        /// <summary>
        /// The service name that must be provided into header "service"
        /// </summary>
        public string ServiceName { get; set; } = "PSC";

        /// <summary>
        /// A valid e-mail address to be informed into /users GET requests. Usually a support e-mail
        /// </summary>
        public string EnrollEmailAddress { get; set; } = "no-reply@mail.example";

        public DocsUserDiscoveryFormat UserDiscoveryFormat { get; set; }

        /// <summary>
        /// Empty by default rather than null, so it can be enumerated without a null check.
        /// </summary>
        public List<string> IdentifierTypes { get; set; } = new List<string>();

        public string BasePscUrl { get; set; } = "Base";
        public Dictionary<string, string> PscUrls { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Both sign-up flags default to false when they are not configured.
        /// </summary>
        public bool IsCertifiedAppSignUpEnabled { get; set; }
        public bool IsUncertifiedAppSignUpEnabled { get; set; }
    }
}

using Melsano.Pki;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Null members are left out of the JSON, so only the fields that belong to the qualifier's
    /// Type appear. A CPS qualifier fills only CpsUri, and a UserNotice fills the Un* fields.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CertificatePolicyQualifierModel
    {
        /// <summary>
        /// The type of the Qualifier
        /// </summary>
        public CertificatePolicyQualifierTypes Type { get; set; }

        /// <summary>
        /// Gets the URI to the Certificate Practice Statement
        /// </summary>
        public string CpsUri { get; set; }

        /// <summary>
        /// Gets the Organization information from the UserNotice qualifier
        /// </summary>
        public string UnOrganization { get; set; }

        /// <summary>
        /// Gets the Notice Numbers information from the UserNotice qualifier
        /// </summary>
        public List<int> UnNoticeNumbers { get; set; }

        /// <summary>
        /// Gets the Explicit Text information from the UserNotice qualifier
        /// </summary>
        public string UnExplicitText { get; set; }
    }
}

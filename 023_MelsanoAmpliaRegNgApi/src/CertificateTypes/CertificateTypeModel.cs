/*
 * Detailed certificate type view: the summary plus authority name, policies, allowed holder types,
 * an order flag and the digest algorithm.
 */
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api.HolderType;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeModel : CertificateTypeSummary
    {
        public string CertificationAuthorityName { get; set; }

        public List<PolicyModel> Policies { get; set; }

        public List<HolderTypeSummary> AllowedHolderTypes { get; set; }

        public bool HasOrders { get; set; }

        public DigestAlgorithms? DigestAlgorithm { get; set; }
    }

    /// <summary>
    /// Read-side policy, without the OID, URL and count checks of the request data.
    /// </summary>
    public class PolicyModel
    {
        public string Oid { get; set; }

        public string StatementUrl { get; set; }

        public List<string> UserNotices { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Xml
{
    /// <summary>
    /// Maps a signature to a policy by the SigPolicyId it declares, so only policies registered
    /// here are accepted on validation.
    /// </summary>
    public class XmlAcceptablePoliciesCatalog : IXmlPolicyMapperBySignature
    {
        private Dictionary<string, XmlPolicySpec> _policies;

        public XmlAcceptablePoliciesCatalog(IEnumerable<XmlPolicySpec> policies = null)
        {
            _policies = new Dictionary<string, XmlPolicySpec>();

            if (policies != null)
            {
                AddPolicies(policies);
            }
        }

        /// <summary>
        /// Combines several catalogs; later catalogs overwrite earlier ones that share a policy id
        /// instead of throwing.
        /// </summary>
        public XmlAcceptablePoliciesCatalog(IEnumerable<XmlAcceptablePoliciesCatalog> catalogs)
            : this((IEnumerable<XmlPolicySpec>)null)
        {
            foreach (var c in catalogs)
            {
                this.MergeWith(c);
            }
        }

        /// <summary>
        /// Adds a policy to the catalog.
        /// </summary>
        /// <param name="policy">The policy to add.</param>
        public void AddPolicy(XmlPolicySpec policy)
        {
            // The policy id is the dictionary key, so a policy without one cannot be looked up and
            // is rejected.
            if (string.IsNullOrEmpty(policy.PolicyId.SigPolicyId))
            {
                throw new ArgumentException("The policy does not contain a policy name");
            }
            // Duplicates throw here, unlike MergeWith, which silently replaces.
            if (_policies.Keys.Contains(policy.PolicyId.SigPolicyId))
            {
                throw new Exception(string.Format("Policy {0} already registered to this catalog",
                        policy.PolicyId.SigPolicyId));
            }
            _policies.Add(policy.PolicyId.SigPolicyId, policy);
        }

        /// <summary>
        /// Adds a set of policies to the catalog.
        /// </summary>
        /// <param name="policies">The policies to add.</param>
        public void AddPolicies(IEnumerable<XmlPolicySpec> policies)
        {
            foreach (XmlPolicySpec policy in policies)
            {
                AddPolicy(policy);
            }
        }

        /// <summary>
        /// Gets the signature policy identified in a signature.
        /// </summary>
        /// <param name="signerInfo">The signature.</param>
        /// <returns>The signature policy. Throws if the signature has no policy identifier or the policy is not in the catalog.</returns>
        public XmlPolicySpec GetPolicy(XmlSignature signerInfo)
        {
            // A signature without a policy id is never matched, even if the catalog holds a single
            // policy.
            if (signerInfo.PolicyIdentifier == null || string.IsNullOrEmpty(signerInfo.PolicyIdentifier.SigPolicyId))
            {
                throw new UnacceptableSignaturePolicyException(
                    string.Format("{0} provided signature without mandatory policy name", signerInfo.SigningCertificate.SubjectDisplayName)
                );
            }
            if (_policies.Keys.Contains(signerInfo.PolicyIdentifier.SigPolicyId))
            {
                return _policies[signerInfo.PolicyIdentifier.SigPolicyId];
            }
            else
            {
                throw new UnacceptableSignaturePolicyException(
                    string.Format("Unacceptable policy {0}", signerInfo.PolicyIdentifier.SigPolicyId)
                );
            }
        }

        /// <summary>
        /// Applies to every policy currently in the catalog; policies added afterwards keep their
        /// own arbitrators.
        /// </summary>
        public void ClearTrustArbitrators(bool propagateToTimestampPolicies = false)
        {
            foreach (var policy in _policies.Values)
            {
                policy.ClearTrustArbitrators(propagateToTimestampPolicies);
            }
        }

        public void AddTrustArbitrator(ITrustArbitrator arbitrator, bool propagateToTimestampPolicies = false)
        {
            foreach (var policy in _policies.Values)
            {
                policy.AddTrustArbitrator(arbitrator, propagateToTimestampPolicies);
            }
        }

        /// <summary>
        /// Entries from the other catalog replace existing ones with the same key, so the last
        /// merged catalog wins on conflicts.
        /// </summary>
        public void MergeWith(XmlAcceptablePoliciesCatalog catalog)
        {
            foreach (var kvp in catalog._policies)
            {
                // note that calling 'AddPolicy' will throw an exception if the policy already exists in the catalog
                _policies[kvp.Key] = kvp.Value;
            }
        }
    }
}

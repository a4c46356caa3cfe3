using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Cades
{
    /// <summary>
    /// Catalog of CAdES signature policies to consider when validating CAdES
    /// signatures.
    /// </summary>
    /// <see cref="CadesSignature.IsValidSignature"/>
    public class CadesAcceptablePoliciesCatalog : ICadesPolicyMapperBySignerInfo
    {
        /// <summary>
        /// The key is the policy OID, so each OID maps to at most one policy in the catalog.
        /// </summary>
        private Dictionary<string, CadesPolicySpec> _policies;

        /// <summary>
        /// Creates a new <see cref="CadesAcceptablePoliciesCatalog"/>
        /// </summary>
        /// <param name="policies">An IEnumerable of <see cref="CadesPolicySpec"/></param>
        public CadesAcceptablePoliciesCatalog(IEnumerable<CadesPolicySpec> policies = null)
        {
            this._policies = new Dictionary<string, CadesPolicySpec>();
            if (policies != null)
            {                
                // A duplicate OID in the input makes AddPolicy throw and leaves the policies added
                // so far in the catalog.
                this.AddPolicies(policies);
            }
        }

        /// <summary>
        /// Creates a new <see cref="CadesAcceptablePoliciesCatalog"/>
        /// </summary>
        /// <param name="catalogs">An IEnumerable of <see cref="CadesAcceptablePoliciesCatalog"/></param>
        public CadesAcceptablePoliciesCatalog(IEnumerable<CadesAcceptablePoliciesCatalog> catalogs) : this()
        {
            foreach(var catalog in catalogs)
            {
                this.MergeWith(catalog);
            }
        }

        /// <summary>
        /// Adds a new policy to this PoliciesCatalog
        /// </summary>
        /// <param name="policy">A <see cref="CadesPolicySpec"/></param>
        public void AddPolicy(CadesPolicySpec policy)
        {
            if (String.IsNullOrEmpty(policy.PolicyOid))
            {
                throw new ArgumentException("give me a policy oid");
            }

            // Unlike MergeWith, adding a policy with an existing OID throws instead of replacing
            // it.
            if (this._policies.Keys.Contains(policy.PolicyOid))
            {
                throw new Exception(String.Format("There is already a policy with oid {0}", policy.PolicyOid));
            }            

            this._policies.Add(policy.PolicyOid, policy);
        }

        /// <summary>
        /// Adds many policies to this PoliciesCatalog
        /// </summary>
        /// <param name="policies">An IEnumerable of <see cref="CadesPolicySpec"/></param>
        public void AddPolicies(IEnumerable<CadesPolicySpec> policies)
        {
            // There is no rollback; if one policy fails, those added before it remain.
            foreach (var cadesPolicySpec in policies)
            {
                AddPolicy(cadesPolicySpec);
            }            
        }

        /// <summary>
        /// Gets a Policy that matches with signerInfo's policy oid 
        /// </summary>
        /// <param name="signerInfo">A <see cref="CadesSignerInfo"/></param>
        /// <returns>A <see cref="CadesPolicySpec"/></returns>
        /// <exception cref="Melsano.Pki.Cades.UnacceptableSignaturePolicyException">
        /// If the policy oid isn't found in this catalog.
        /// </exception>
        public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo)
        {
            // A missing policy or an empty OID is treated as an unacceptable policy rather than an
            // argument error.
            if (signerInfo.SignaturePolicy == null || String.IsNullOrEmpty(signerInfo.SignaturePolicy.Oid))
            {
                throw new UnacceptableSignaturePolicyException(
                    String.Format("The subject {0} signed the message without a valid signature policy",
                        signerInfo.SigningCertificate.SubjectDisplayName));   
            }

            if (this._policies.Keys.Contains(signerInfo.SignaturePolicy.Oid))
            {
                return this._policies[signerInfo.SignaturePolicy.Oid];
            }
            else
            {
                throw new UnacceptableSignaturePolicyException(
                    String.Format("Signature policy {0} was not found in catalog", signerInfo.SignaturePolicy.Oid));
            }
        }

        /// <summary>
        /// Clear all TrustArbitrators of all policies added to current instance.
        /// </summary>
        public void ClearTrustArbitrators(bool propagateToTimestampPolicies = false)
        {
            // This changes the shared policy objects, so other catalogs holding the same instances
            // see the change too.
            foreach (var policy in this._policies.Values)
            {
                policy.ClearTrustArbitrator(propagateToTimestampPolicies);
            }
        }

        /// <summary>
        /// Append a new TrustArbitrator to all policies added to current instance.
        /// </summary>
        public void AddTrustArbitrator(ITrustArbitrator arbitrator, bool propagateToTimestampPolicies = false)
        {
            foreach (var policy in this._policies.Values)
            {
                policy.AddTrustArbitrator(arbitrator, propagateToTimestampPolicies);
            }
        }

        /// <summary>
        /// Merge the policies from a given catalog into this one.
        /// </summary>
        /// <param name="catalog">Another catalog</param>
        public void MergeWith(CadesAcceptablePoliciesCatalog catalog)
        {
            foreach(var policyOidPolicySpec in catalog._policies)
            {
                // Policy objects are shared by reference with the source catalog and not copied.
                this._policies[policyOidPolicySpec.Key] = policyOidPolicySpec.Value;
            }
        }
    }
}

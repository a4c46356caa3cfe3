using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// A catalog of acceptable policies to use with a IPadesPolicyMapperBySignerInfo (e.g.: ValidationSettings.PoliciesForValidation).
	/// </summary>
	public class PadesAcceptablePoliciesCatalog : IPadesPolicyMapperBySignerInfo {
		/// <summary>
		/// Keyed by the policy's SignerSpecs.PolicyOid, so each OID holds at most one policy.
		/// </summary>
		Dictionary<string, PadesPolicySpec> byOid = new Dictionary<string, PadesPolicySpec>();
		/// <summary>
		/// Used only when a signature has no policy OID and is a timestamp; when null, such
		/// signatures are rejected.
		/// </summary>
		internal IPadesPolicyMapperBySignerInfo DefaultDocumentTimestampPolicy;

		/// <summary>
		/// Initializes a new empty PadesAcceptablePoliciesCatalog.
		/// </summary>
		/// <param name="policies">An optional collection of policies to add.</param>
		public PadesAcceptablePoliciesCatalog(IEnumerable<PadesPolicySpec> policies = null) {
			if (policies != null) {
				AddPolicies(policies);
			}
		}

		/// <summary>
		/// Initializes a new PadesAcceptablePoliciesCatalog with the policies from other catalogs.
		/// If more than one catalog have policies with the same OIDs, the last ones in the enumeration take precedence.
		/// </summary>
		/// <param name="catalogs">A collection of catalogs with the policies to add.</param>
		public PadesAcceptablePoliciesCatalog(IEnumerable<PadesAcceptablePoliciesCatalog> catalogs)
			: this((IEnumerable<PadesPolicySpec>)null) {
			// Later catalogs overwrite earlier ones on equal OIDs because MergeWith assigns by
			// key. DefaultDocumentTimestampPolicy is not copied from any of them.
			foreach (var catalog in catalogs) {
				MergeWith(catalog);
			}
		}

		/// <summary>
		/// Adds a PAdES policy to this catalog.
		/// </summary>
		/// <param name="policy">The policy to add.</param>
		public void AddPolicy(PadesPolicySpec policy) {
			// An empty OID cannot serve as a lookup key, so it is rejected before any duplicate
			// check.
			if (string.IsNullOrEmpty(policy.SignerSpecs.PolicyOid)) {
				throw new ArgumentException("The PadesPolicySpec must have a SignerSpecs.PolicyOid to be used in a PadesAcceptablePoliciesCatalog");
			}
			// Unlike MergeWith, adding a second policy with the same OID throws instead of
			// replacing the first.
			if (byOid.Keys.Contains(policy.SignerSpecs.PolicyOid)) {
				throw new Exception(string.Format("The PadesPolicySpec with policy OID '{0}' has already been added to this PadesAcceptablePoliciesCatalog", policy.SignerSpecs.PolicyOid));
			}
			byOid.Add(policy.SignerSpecs.PolicyOid, policy);
		}

		/// <summary>
		/// Adds many PAdES policies to this catalog.
		/// </summary>
		/// <param name="policies">The policies to add.</param>
		public void AddPolicies(IEnumerable<PadesPolicySpec> policies) {
			// Not atomic: if a later policy throws, the earlier ones in the sequence remain added.
			foreach (var policy in policies) {
				AddPolicy(policy);
			}
		}

		/// <summary>
		/// Gets a policy by PadesSignerInfo.
		/// </summary>
		/// <param name="signerInfo">The signer information.</param>
		/// <returns>A policy.</returns>
		public PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo) {
			// A missing policy and an empty OID are treated alike. Only timestamps may fall back
			// to the default; other signatures throw.
			if (signerInfo.Signer.SignaturePolicy is null || string.IsNullOrEmpty(signerInfo.Signer.SignaturePolicy.Oid)) {
				// Document timestamps normally don't have a signature policy
				if (signerInfo.IsTsp && DefaultDocumentTimestampPolicy != null) {
					return DefaultDocumentTimestampPolicy.GetPolicy(signerInfo);
				}
				throw new UnacceptableSignaturePolicyException($"The signature by '{signerInfo.Signer.SigningCertificate.SubjectDisplayName}' has no signature policy");
			}
			// Unknown OIDs throw rather than returning null, so callers never receive a null
			// policy from this method.
			if (byOid.Keys.Contains(signerInfo.Signer.SignaturePolicy.Oid)) {
				return byOid[signerInfo.Signer.SignaturePolicy.Oid];
			} else {
				throw new UnacceptableSignaturePolicyException($"The signature policy '{signerInfo.Signer.SignaturePolicy.Oid}' is not acceptable");
			}
		}

		/// <summary>
		/// Remove all trust aribtrators from all the catalog's policies.
		/// </summary>
		/// <param name="propagateToTimestampPolicies">If <c>true</c>, propagates this call to all catalog's policies' timestamp policies.</param>
		public void ClearTrustArbitrators(bool propagateToTimestampPolicies = false) {
			// Acts on the PadesPolicySpec instances held here; when MergeWith has shared an
			// instance with another catalog, that catalog sees the change too.
			foreach (var policy in byOid.Values) {
				policy.ClearTrustArbitrators(propagateToTimestampPolicies);
			}
		}

		/// <summary>
		/// Adds a trust arbitrator to all the catalog's policies.
		/// </summary>
		/// <param name="arbitrator">The trust arbitrator to add.</param>
		/// <param name="propagateToTimestampPolicies">If <c>true</c>, propagates this call to all catalog's policies' timestamp policies.</param>
		public void AddTrustArbitrator(ITrustArbitrator arbitrator, bool propagateToTimestampPolicies = false) {
			foreach (var policy in byOid.Values) {
				policy.AddTrustArbitrator(arbitrator, propagateToTimestampPolicies);
			}
		}

		/// <summary>
		/// Merges this catalog with another catalog.
		/// If the other catalog has a policy with the same OID, replaces this catalogs' policy.
		/// This catalog's default document timestamp policy remains unchanged.
		/// </summary>
		/// <param name="catalog">A catalog with the policies to add.</param>
		public void MergeWith(PadesAcceptablePoliciesCatalog catalog) {
			// Copies references, not policies, so both catalogs share the same PadesPolicySpec
			// objects afterwards.
			foreach (var item in catalog.byOid) {
				byOid[item.Key] = item.Value;
			}
		}
	}
}

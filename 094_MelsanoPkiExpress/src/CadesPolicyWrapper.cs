using Melsano.Pki;
using Melsano.Pki.Cades;
using System;
using System.Linq;

namespace Melsano.PkiExpress {
	/// <summary>
	/// A CAdES policy mapper which allows some customization globally.
	/// </summary>
	class CadesPolicyWrapper : ICadesPolicyMapper {

		/// <summary>
		/// The underlying policy mapper.
		/// </summary>
		private ICadesPolicyMapper underlyingMapper;

		/// <summary>
		/// A factory for producing policies.
		/// </summary>
		private Func<CadesPolicySpec> policyFactory;


		/// <summary>
		/// Initializes a new instance of CadesPolicyWrapper class.
		/// </summary>
		/// <param name="underlyingMapper">The underlying policy mapper.</param>
		public CadesPolicyWrapper(ICadesPolicyMapper underlyingMapper) {
			// Exactly one of the two sources is set per instance; rejecting null here keeps
			// GetPolicy from falling back to a missing factory.
			if (underlyingMapper == null) throw new ArgumentNullException(nameof(underlyingMapper));
			this.underlyingMapper = underlyingMapper;
		}

		/// <summary>
		/// Initializes a new instance of CadesPolicyWrapper class.
		/// </summary>
		/// <param name="policyFactory">A factory function which returns policy instances.</param>
		public CadesPolicyWrapper(Func<CadesPolicySpec> policyFactory) {
			// With no underlying mapper, every GetPolicy call invokes this factory, so each call
			// works on whatever instance the factory returns.
			if (policyFactory == null) throw new ArgumentNullException(nameof(policyFactory));
			this.policyFactory = policyFactory;
		}

		/// <summary>
		/// Gets and sets a trust arbitrator to replace any other trust arbitrators provided
		/// by the underlying policy mapper.
		/// </summary>
		public ITrustArbitrator OverrideTrustArbitrator { get; set; }

		/// <summary>
		/// Gets and sets the parameter that interests us from the signed attributes generation options.
		/// </summary>
		public bool? OverrideIncludeCrlsInSignedData { get; set; }

		/// <summary>
		/// Gets and sets the parameter that interests us from the signed attributes generation options.
		/// </summary>
		public InclusionLevel? OverrideIncludeCertificatesInSignedData { get; set; }

		/// <summary>
		/// Implements the ICadesPolicyMapper method.
		/// </summary>
		/// <param name="certificate">The certificate that will be used to sign.</param>
		/// <returns>CadesPolicySpec</returns>
		public CadesPolicySpec GetPolicy(PKCertificate certificate) {
			// The underlying mapper takes precedence when present; otherwise the factory supplies
			// the policy, and the certificate is ignored.
			var policy = underlyingMapper != null ? underlyingMapper.GetPolicy(certificate) : policyFactory();
			// Arbitrators from the underlying policy are cleared before adding the override, so
			// only the override decides trust.
			if (OverrideTrustArbitrator != null) {
				policy.ClearTrustArbitrator(true);
				policy.AddTrustArbitrator(OverrideTrustArbitrator, true);
			}
			// A null override leaves the policy's own setting untouched; only a set value replaces
			// it.
			if (OverrideIncludeCrlsInSignedData != null) {
				// In this case, we are a bit unfair to the PKI SDK. It specifically says there we shouldn't depend on
				// the settings of this flag. We just want, for performance reasons, to avoid multiple revocation checks.
				policy.AttributeGeneration.IncludeCrlsInSignedData = OverrideIncludeCrlsInSignedData.Value;
			}
			// Same rule as the CRL flag: null keeps the underlying inclusion level.
			if (OverrideIncludeCertificatesInSignedData != null) {
				policy.AttributeGeneration.IncludeCertificatesInSignedData = OverrideIncludeCertificatesInSignedData.Value;
			}
			return policy;
		}

	}

}

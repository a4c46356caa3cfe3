/*
 * Contract for registering signature policies with a trust arbitrator and options, either as one
 * default policy or as a set of explicit policies.
 */
using Melsano.Pki;
using Melsano.TelreTo.Site.Classes.Cache;
using Melsano.TelreTo.Site.Utils;
using System.Collections.Generic;
using System.Net.Http;

namespace Melsano.TelreTo.Site.Classes {
	public interface ITelreToPolicyMapper {
		void SetDefaultPolicy(SignaturePolicy policy, ITrustArbitrator trustArbitrator, PolicyOptions options);
		void SetExplicitPolicies(IEnumerable<SignaturePolicy> policies, ITrustArbitrator trustArbitrator, PolicyOptions options);
	}
}

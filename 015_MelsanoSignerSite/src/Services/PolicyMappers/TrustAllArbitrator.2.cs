/*
 * Trust arbitrator that accepts any root certificate, returning true with no validation results,
 * and hands out a new in-memory certificate store on each call.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;

namespace Melsano.Signer.Site.Services.PolicyMappers;

public class TrustAllArbitrator : ITrustArbitrator
{
	public ICertificateStore GetCertificateStore()
	{
		return new MemoryCertificateStore();
	}

	public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults? vr)
	{
		vr = null;
		return true;
	}
}

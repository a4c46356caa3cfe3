/*
 * Links a signer's certificate to attribute certificates. The signer's PkiBrazil CPF value is used
 * as the lookup parameter, only the 'cns' metadata entry is kept for suitability, and an attribute
 * certificate qualifies only when its Dalvanex parameters carry a Cartorio Cns equal to the
 * document's 'cns'.
 */
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Pki;
using Melsano.TelreTo.Site.Services;
using System.Collections.Specialized;

namespace Melsano.TelreTo.Site.Services.Custom.Rib;

public class RibAttributeCertificateIntegrationService : IAttributeCertificateIntegrationService
{
	public string GetQueryParameter(PKCertificate certificate)
	{
		return certificate.PkiBrazil.CPF;
	}

	public NameValueCollection GetSuitabilityRelevantMetadata(NameValueCollection metadata)
	{
		return new NameValueCollection
		{
			["cns"] = metadata["cns"]
		};
	}

	public bool IsSuitable(Amplia.Client.Certificate certificate, NameValueCollection metadata)
	{
		// Both values are compared as parsed integers, so '001234' matches '1234'. Any of these
		// gives false: another parameter type, a missing Cartorio, or text that does not parse.
		if (certificate.Parameters is DalvanexCertificateParameters parameters
			&& int.TryParse(metadata["cns"], out var cns)
			&& int.TryParse(parameters.Cartorio?.Cns, out var certificateCns))
		{
			return cns == certificateCns;
		}
		return false;
	}
}

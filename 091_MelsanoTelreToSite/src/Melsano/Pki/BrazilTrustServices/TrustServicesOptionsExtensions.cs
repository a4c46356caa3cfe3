using Melsano.Pki.BrazilTrustServices;

namespace Melsano.Pki.BrazilTrustServices;

public static class TrustServicesOptionsExtensions
{
	/// <summary>
	/// Checks if the trust service options contains at least one configured external service.
	/// </summary>
	public static bool HasConfiguredServices(this TrustServicesOptions options) => options.Services?.Any() == true;
}

using Melsano.Signer.Api;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site.Configuration;

public static class OidcConfigExtensions
{
	/// <summary>
	/// The comparison ignores case. A CpfClaim never configured means the CPF is the username.
	/// </summary>
	public static bool IsUsernameCpf(this OidcConfig oidcConfig)
		=> string.IsNullOrEmpty(oidcConfig.CpfClaim) || oidcConfig.CpfClaim.Equals("preferred_username", StringComparison.InvariantCultureIgnoreCase);

	/// <summary>
	/// The identifier is required unless the mode configured for the default type is nullable.
	/// </summary>
	public static bool IsCountryIdentifierRequired(this OidcConfig oidcConfig, IdentifierScopeConfig identifierScopeConfig)
	{
		var defaultType = identifierScopeConfig.GetDefaultIdentifierType();
		var mode = identifierScopeConfig.GetModeForType(defaultType);

		return !mode.IsNullable();
	}
}

/*
 * Fills in and checks IdentifierScopeConfig when the options are built, taking legacy values from
 * AppGeneralConfig and checking them against the OIDC settings. Configure runs four steps in a
 * fixed order, and the order matters. The first step fills an empty default identifier type from
 * the legacy setting. Each later step reads GetDefaultIdentifierType, so it depends on that value
 * being set. Allowed types and modes are then made consistent with the default, and validation
 * throws InvalidOperationException for combinations that cannot work together.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Configuration;

public class IdentifierScopeConfigConfigurator(IOptions<AppGeneralConfig> appGeneralConfig, IOptions<OidcConfig> oidcConfig) : IConfigureOptions<IdentifierScopeConfig>
{
	private readonly IOptions<AppGeneralConfig> appGeneralConfig = appGeneralConfig;
	/// <summary>
	/// The OIDC settings are read once, when the configurator is constructed.
	/// </summary>
	private readonly OidcConfig oidcConfig = oidcConfig.Value;

	public void Configure(IdentifierScopeConfig options)
	{
		migrateDefaultIdentifierType(options);
		resolveAllowedIdentifierTypes(options);
		migrateIdentifierModes(options);
		validate(options);
	}

	private void resolveAllowedIdentifierTypes(IdentifierScopeConfig options)
	{
		if (!options.EnableMultipleIdentifiersPerUser)
		{
			// With only one identifier per user, any configured list is overwritten so that the
			// default type is the only allowed type.
			options.AllowedIdentifierTypes = options.GetDefaultIdentifierType().ToString();
			return;
		}

		ensureDefaultIdentiferTypeIsAllowed(options);
	}

	private void ensureDefaultIdentiferTypeIsAllowed(IdentifierScopeConfig options)
	{
		var allowedIdentifierTypes = options.GetAllowedIdentifierTypes();
		var defaultIdentifierType = options.GetDefaultIdentifierType();

		if (allowedIdentifierTypes.Contains(defaultIdentifierType))
			return;

		// The default type is appended to the end of the existing comma-separated list. Types
		// already in the list keep their order.
		options.AllowedIdentifierTypes = string.Join(",", allowedIdentifierTypes.Append(defaultIdentifierType));
	}

	private void migrateDefaultIdentifierType(IdentifierScopeConfig options)
	{
		if (!string.IsNullOrEmpty(options.DefaultIdentifierType))
			return;

		// Migrate legacy AppGeneralConfig.IdentifierType as defaultIdentifierType
		options.DefaultIdentifierType = appGeneralConfig.Value.IdentifierType.ToString();
	}

	private void migrateIdentifierModes(IdentifierScopeConfig options)
	{
		var modes = options.GetIdentifierModes();
		var defaultIdentifierType = options.GetDefaultIdentifierType();

		if (!modes.ContainsKey(defaultIdentifierType))
			modes[defaultIdentifierType] = appGeneralConfig.Value.CountryIdentifierMode;

		options.IdentifierModes = string.Join(",", modes.Select(kv => $"{kv.Key}={kv.Value}"));
	}

	private void validate(IdentifierScopeConfig options)
	{
		if (!options.EnableMultipleIdentifiersPerUser)
		{
			if (options.RequireAtLeastOneIdentifier)
			{
				throw new InvalidOperationException("RequireAtLeastOneIdentifier is active but EnableMultipleIdentifiersPerUser is not. RequireAtLeastOneIdentifier can only be used when multiple identifiers are enabled.");
			}
			return;
		}

		// IsUsernameCpf is also true when CpfClaim was never set, so multiple identifiers require
		// an explicit CpfClaim other than "preferred_username".
		if (oidcConfig.IsUsernameCpf() /*config was never configured or it's purposely set to CPF*/)
		{
			throw new InvalidOperationException("EnableMultipleIdentifiersPerUser is active but the OIDC configuration is set to use CPF as username. When using CPF as username, multiple identifiers cannot be enabled.");
		}
	}
}

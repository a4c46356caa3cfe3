using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Model;
using Microsoft.Extensions.Options;
using Melsano.Signer.Domain;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site.Configuration;



// Scope-level settings
public class IdentifierScopeConfig
{
    /// <summary>
    /// The three string settings are parsed by IdentifierScopeConfigExtensions; enum names that
    /// fail to parse throw when read.
    /// </summary>
    public bool EnableMultipleIdentifiersPerUser { get; set; }
    public string AllowedIdentifierTypes { get; set; }
    public string DefaultIdentifierType { get; set; }
    public string IdentifierModes { get; set; }
    public bool DisableGrantIdIdentifierSync { get; set; }
    public bool DisableSyncIdentifiersJob { get; set; }
    public bool RequireAtLeastOneIdentifier { get; set; }
}

/// <summary>
/// Configures <see cref="IdentifierScopeConfig"/> with migration and defaults logic.
/// Migrates legacy <see cref="AppGeneralConfig"/> settings to the scope-keyed structure,
/// auto-prepends the default identifier type to the allowed list, and validates configuration consistency.
/// </summary>
public class IdentifierScopeConfigConfigurator : IConfigureOptions<IdentifierScopeConfig>
{
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly OidcConfig oidcConfig;

    public IdentifierScopeConfigConfigurator(IOptions<AppGeneralConfig> appGeneralConfig, IOptions<OidcConfig> oidcConfig)
    {
        this.appGeneralConfig = appGeneralConfig;
        this.oidcConfig = oidcConfig.Value;
    }

    /// <summary>
    /// Order matters: the default type must be filled before it is appended to the allowed list,
    /// and both must be settled before modes are rebuilt and validated.
    /// </summary>
    public void Configure(IdentifierScopeConfig options)
    {
        migrateDefaultIdentifierType(options);
        ensureDefaultIdentiferTypeIsAllowed(options);
        migrateIdentifierModes(options);
        validate(options);
    }

    /// <summary>
    /// Example: allowed "A" with default "B" becomes "A,B", so the default type is always allowed
    /// after configuration.
    /// </summary>
    private void ensureDefaultIdentiferTypeIsAllowed(IdentifierScopeConfig options)
    {
        var allowedTypes = options.GetAllowedIdentifierTypes();
        var defaultType = options.GetDefaultIdentifierType();
        if(allowedTypes.Contains(defaultType))
            return;
        options.AllowedIdentifierTypes = string.Join(",", allowedTypes.Append(defaultType));
    }

    /// <summary>
    /// Only fills a blank value; an explicit scope setting wins over the legacy general setting.
    /// </summary>
    private void migrateDefaultIdentifierType(IdentifierScopeConfig options)
    {
        if(!string.IsNullOrEmpty(options.DefaultIdentifierType))
            return;
        options.DefaultIdentifierType = appGeneralConfig.Value.IdentifierType.ToString();
    }

    /// <summary>
    /// Reading modes already adds Optional for every allowed type, so only the default type, which
    /// is now allowed, can still lack a mode here. The string is rewritten, so later reads see the
    /// fully expanded list.
    /// </summary>
    private void migrateIdentifierModes(IdentifierScopeConfig options)
    {
        var modes = options.GetIdentifierModes();
        var defaultType = options.GetDefaultIdentifierType();

        // If the default type has no mode defined, set it to the legacy CountryIdentifierMode
        if(!modes.ContainsKey(defaultType))
            modes[defaultType] = appGeneralConfig.Value.CountryIdentifierMode;

        // Reconstruct the IdentifierModes string from the final dictionary
        options.IdentifierModes = string.Join(",", modes.Select(kv => $"{kv.Key}={kv.Value}"));
    }

    /// <summary>
    /// Fails startup on inconsistent combinations instead of letting them reach request handling.
    /// </summary>
    private void validate(IdentifierScopeConfig options)
    {
        if(!options.EnableMultipleIdentifiersPerUser)
        {
            if(options.RequireAtLeastOneIdentifier)
                throw new InvalidOperationException(
                    $"{nameof(IdentifierScopeConfig.RequireAtLeastOneIdentifier)} is active but " +
                    $"{nameof(IdentifierScopeConfig.EnableMultipleIdentifiersPerUser)} is not. " +
                    $"{nameof(IdentifierScopeConfig.RequireAtLeastOneIdentifier)} can only be used when multiple identifiers are enabled.");

            // This count includes the default type appended earlier, so an allowed list that
            // differs from the default already counts as two types.
            if(options.GetAllowedIdentifierTypes().Count() > 1)
                throw new InvalidOperationException(
                    $"{nameof(IdentifierScopeConfig.EnableMultipleIdentifiersPerUser)} is not active but multiple allowed identifier types are configured. " +
                    $"When multiple identifiers are not enabled, only one identifier type can be allowed.");
            
            return; // No further validation needed if multiple identifiers are not enabled
        }

        // The second condition is always true here, because the single-identifier case has already
        // returned.
        if(oidcConfig.IsUsernameCpf() && options.EnableMultipleIdentifiersPerUser)
            throw new InvalidOperationException(
                $"{nameof(IdentifierScopeConfig.EnableMultipleIdentifiersPerUser)} is active but the OIDC configuration is set to use CPF as username. " +
                $"When using CPF as username, multiple identifiers cannot be enabled.");
    }
}

public static class IdentifierScopeConfigExtensions
{
    // Default fallback for identifier types without a configured mode
    private const CountryIdentifierModes DefaultIdentifierMode = CountryIdentifierModes.Optional;

    /// <summary>
    /// Parses the comma-separated allowed identifier types string into a typed list.
    /// </summary>
    public static List<IdentifierTypes> GetAllowedIdentifierTypes(this IdentifierScopeConfig config)
    {
        // A null or empty setting yields an empty list, and names are matched case-sensitively
        // after trimming.
        return (config.AllowedIdentifierTypes ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(a => (IdentifierTypes)Enum.Parse(typeof(IdentifierTypes), a.Trim()))
            .ToList();
    }

    /// <summary>
    /// Returns the default identifier type. Throws if not configured.
    /// </summary>
    public static IdentifierTypes GetDefaultIdentifierType(this IdentifierScopeConfig config)
    {
        // Throws if read before the configurator has filled the value.
        if(string.IsNullOrEmpty(config.DefaultIdentifierType))
            throw new InvalidOperationException($"{nameof(IdentifierScopeConfig.DefaultIdentifierType)} is not configured in {nameof(IdentifierScopeConfig)}. Ensure the {nameof(IdentifierScopeConfigConfigurator)} has run.");
        return (IdentifierTypes)Enum.Parse(typeof(IdentifierTypes), config.DefaultIdentifierType.Trim());
    }

    /// <summary>
    /// Parses the IdentifierModes configuration string into a typed dictionary.
    /// Format: "IdentifierType=Mode,IdentifierType=Mode,..."
    /// Returns an empty dictionary if not configured.
    /// </summary>
    public static Dictionary<IdentifierTypes, CountryIdentifierModes> GetIdentifierModes(this IdentifierScopeConfig config)
    {
        var result = new Dictionary<IdentifierTypes, CountryIdentifierModes>();

        if(string.IsNullOrEmpty(config.IdentifierModes))
            return result;

        var entries = config.IdentifierModes.Split(',', StringSplitOptions.RemoveEmptyEntries);
        foreach(var entry in entries)
        {
            // Splits on the first '=' only, so "Cpf=Required" gives two parts and any later '='
            // stays in the mode text.
            var parts = entry.Split('=', 2);
            
            if(parts.Length != 2)
                throw new InvalidOperationException($"Invalid {nameof(IdentifierScopeConfig.IdentifierModes)} entry: '{entry}'. Expected format: 'IdentifierType=Mode'.");

            var type = (IdentifierTypes)Enum.Parse(typeof(IdentifierTypes), parts[0].Trim());
            var mode = (CountryIdentifierModes)Enum.Parse(typeof(CountryIdentifierModes), parts[1].Trim());
            // A repeated type keeps the last entry.
            result[type] = mode;
        }

        // Implicit default mode for all allowed types without a defined mode
        var allowedTypes = config.GetAllowedIdentifierTypes();
        foreach(var type in allowedTypes)
        {
            if(!result.ContainsKey(type))
                result[type] = DefaultIdentifierMode;
        }

        return result;
    }

    /// <summary>
    /// Returns the mode for the specified identifier type.
    /// Falls back to the default mode if not explicitly defined.
    /// </summary>
    public static CountryIdentifierModes GetModeForType(this IdentifierScopeConfig config, IdentifierTypes type)
    {
        // Parses the string on every call, so callers that check several types pay for repeated
        // parsing.
        var modes = config.GetIdentifierModes();
        return modes.TryGetValue(type, out var mode) ? mode : DefaultIdentifierMode;
    }

    /// <summary>
    /// Returns the mode configured for the default identifier type.
    /// </summary>
    public static CountryIdentifierModes GetModeForDefaultType(this IdentifierScopeConfig config)
    {
        var defaultType = config.GetDefaultIdentifierType();
        return config.GetModeForType(defaultType);
    }

    /// <summary>
    /// Determines whether an identifier is required for the specified type.
    /// Returns false if the type's mode is nullable.
    /// </summary>
    public static bool IsIdentifierRequiredForType(this IdentifierScopeConfig config, IdentifierTypes type)
    {
        return !config.GetModeForType(type).IsNullable();
    }

    /// <summary>
    /// In single-identifier mode the selected type is ignored and the default type decides; in
    /// multi mode a null selection means no value is required.
    /// </summary>
    public static bool IsIdentifierValueRequired(this IdentifierScopeConfig config, IdentifierTypes? selectedType)
    {
        if(!config.EnableMultipleIdentifiersPerUser)
            return IsIdentifierRequiredForType(config, config.GetDefaultIdentifierType());
        return selectedType.HasValue && config.IsIdentifierRequiredForType(selectedType.Value);
    }

    public static bool IsAtLeastOneIdentifierRequired(this IdentifierScopeConfig config)
    {
        // Only has an effect in multi-identifier mode, matching the rule that validate enforces.
        return config.EnableMultipleIdentifiersPerUser && config.RequireAtLeastOneIdentifier;
    }

    public static bool IsIdentifierRequired(this IdentifierScopeConfig config, IdentifierTypes? selectedType)
    {
        return config.IsIdentifierValueRequired(selectedType) ||
               config.IsAtLeastOneIdentifierRequired();
    }

    /// <summary>
    /// Also reports missing when the list holds identifiers but none of them is of an allowed type.
    /// </summary>
    public static bool IsRequiredIdentifierMissing(this IdentifierScopeConfig config, IdentifierTypes? selectedType,
        string identifier, List<UserIdentifierModel> identifiers)
    {
        if(config.IsIdentifierValueRequired(selectedType) && string.IsNullOrEmpty(identifier))
            return true;
        if(config.IsAtLeastOneIdentifierRequired() && !config.HasAnyAllowedIdentifier(identifier, identifiers))
            return true;
        return false;
    }

    public static bool HasAnyAllowedIdentifier(this IdentifierScopeConfig config, string identifier, List<UserIdentifierModel> identifiers)
    {
        // A non-empty current input counts even if its type is not allowed.
        if(!string.IsNullOrEmpty(identifier))
            return true; // Current input has a value, so at least one identifier is considered present

        var allowedTypes = config.GetAllowedIdentifierTypes();
        return identifiers != null && identifiers.Any(i => !string.IsNullOrEmpty(i.Value) && allowedTypes.Contains(i.Type)); 
    }
}

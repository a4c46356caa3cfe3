using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Entities.Predicates;

namespace Melsano.Signer.Site.Configuration {

	/// <summary>
	/// Configs for multiple identifier support on user enrollments and signatures.
	/// Allows each user to have multiple identifiers of different types, with a configurable default.
	/// </summary>
	public class IdentifierScopeConfig {

		/// <summary>
		/// Whether multiple identifiers per user is enabled.
		/// When false, the system operates with a single identifier per user (backward compatible).
		/// </summary>
		public bool EnableMultipleIdentifiersPerUser { get; set; }

		/// <summary>
		/// If set (requires EnableMultipleIdentifiersPerUser = true), the user must provide at least
		/// one identifier of an allowed type.
		/// </summary>
		public bool RequireAtLeastOneIdentifier { get; set; }

		/// <summary>
		/// Comma-separated list of allowed identifier types.
		/// Example: "CPF,Email,Phone"
		/// </summary>
		public string? AllowedIdentifierTypes { get; set; }

		/// <summary>
		/// The default identifier type for new enrollments and signature contacts.
		/// </summary>
		public string? DefaultIdentifierType { get; set; }

		/// <summary>
		/// Per-type identifier mode configuration. Format: "TypeName=Mode,TypeName=Mode".
		/// When empty, every type uses the default mode.
		/// Example for Brazil: "CPF=Optional,Email=Required,Phone=NoIdentifier"
		/// </summary>
		public string? IdentifierModes { get; set; }

		/// <summary>
		/// If disabled, identifiers will not be added to the grant by the sync job.
		/// Defaults to enabled (false).
		/// </summary>
		public bool DisableGrantIdIdentifierSync { get; set; }

		/// <summary>
		/// If true, disables the NotificationSyncIdentifiersJob, the background job that syncs
		/// identifiers from Notification.DocumentSigners to Grant.GrantId.
		/// </summary>
		public bool DisableSyncIdentifiersJob { get; set; }
	}

	/// <summary>
	/// Extensions on IdentifierScopeConfig to parse config values into typed results.
	/// </summary>
	public static class IdentifierScopeConfigExtensions {

		/// <summary>
		/// This mode applies to allowed types missing from IdentifierModes and to any type with no
		/// entry at all.
		/// </summary>
		private const CountryIdentifierModes DefaultIdentifierMode = CountryIdentifierModes.NoIdentifier;

		/// <summary>
		/// Gets the allowed identifier types as a typed enum list.
		/// </summary>
		public static List<IdentifierTypes> GetAllowedIdentifierTypes(this IdentifierScopeConfig config) {
			// Null or blank gives an empty list. Names are trimmed and matched case-sensitively,
			// and an unknown name throws. The string is parsed again on every call.
			return (config.AllowedIdentifierTypes ?? "")
				.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(a => (IdentifierTypes)Enum.Parse(typeof(IdentifierTypes), a.Trim()))
				.ToList();
		}

		/// <summary>
		/// Gets the default identifier type. Throws when it is not configured.
		/// </summary>
		public static IdentifierTypes GetDefaultIdentifierType(this IdentifierScopeConfig config) {
			// Null or empty throws instead of picking a type, so callers never run on an implicit
			// default.
			if (string.IsNullOrEmpty(config.DefaultIdentifierType)) {
				throw new InvalidOperationException("DefaultIdentifierType is not configured in IdentifierScopeConfig. Ensure the IdentifierScopeConfigConfigurator has run.");
			}
			// Enum.Parse also accepts a numeric string, even one that matches no named value.
			return (IdentifierTypes)Enum.Parse(typeof(IdentifierTypes), config.DefaultIdentifierType.Trim());
		}

		/// <summary>
		/// Whether the identifier is not informed at all: multiple identifiers are enabled and
		/// neither an identifier type was selected nor an identifier was provided.
		/// </summary>
		public static bool IsIdentifierNotInformed(this IdentifierScopeConfig config, IdentifierTypes? identifierType, string? identifier) {
			// Always false when multiple identifiers are disabled, even with no type and no value.
			return config.EnableMultipleIdentifiersPerUser && identifierType is null && string.IsNullOrEmpty(identifier);
		}

		/// <summary>
		/// Whether the default identifier type allows the user to be found later.
		/// Delegates to <see cref="IdentifierSearchPolicy"/>, the single source of truth shared with the
		/// search query, so both can never drift out of sync.
		/// </summary>
		public static bool IsDefaultIdentifierSearchable(this IdentifierScopeConfig config) {
			// Throws when DefaultIdentifierType is not configured.
			return IdentifierSearchPolicy.IsSearchable(config.GetDefaultIdentifierType());
		}

		/// <summary>
		/// Gets the identifier modes configuration as a per-type dictionary.
		/// Parses from config string "TypeName=Mode,TypeName=Mode"; allowed types not listed get the default mode.
		/// When not configured, the dictionary is empty.
		/// </summary>
		public static Dictionary<IdentifierTypes, CountryIdentifierModes> GetIdentifierModes(this IdentifierScopeConfig config) {
			// Parse from config string: "CPF=Optional,Email=Required,Phone=NoIdentifier"
			Dictionary<IdentifierTypes, CountryIdentifierModes> modes = new Dictionary<IdentifierTypes, CountryIdentifierModes>();

			// Returns early without applying defaults for allowed types. GetModeForType still
			// yields DefaultIdentifierMode for them.
			if (string.IsNullOrEmpty(config.IdentifierModes)) {
				return modes;
			}

			string[] entries = config.IdentifierModes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var entry in entries) {
				// The split is limited to two parts. "CPF=A=B" gives the mode "A=B", which then
				// fails Enum.Parse, and an entry with no '=' throws below.
				string[] parts = entry.Split(new char[] { '=' }, 2);
				if (parts.Length != 2) {
					throw new InvalidOperationException($"Invalid IdentifierModes entry: '{entry}'. Expected format: 'IdentifierType=Mode'.");
				}
				IdentifierTypes type = (IdentifierTypes)Enum.Parse(typeof(IdentifierTypes), parts[0].Trim());
				CountryIdentifierModes mode = (CountryIdentifierModes)Enum.Parse(typeof(CountryIdentifierModes), parts[1].Trim());
				// A repeated type does not raise an error; the last entry wins.
				modes[type] = mode;
			}

			// Apply defaults for any allowed type not explicitly configured
			List<IdentifierTypes> allowedTypes = config.GetAllowedIdentifierTypes();
			// Explicit entries take precedence. Only absent allowed types receive the default
			// mode.
			foreach (IdentifierTypes type in allowedTypes) {
				if (!modes.ContainsKey(type)) {
					modes[type] = DefaultIdentifierMode;
				}
			}

			return modes;
		}

		/// <summary>
		/// Gets the configured mode for a specific identifier type, or the default mode when it is not configured.
		/// </summary>
		public static CountryIdentifierModes GetModeForType(this IdentifierScopeConfig config, IdentifierTypes type) {
			// The whole string is parsed again on each call, so any malformed IdentifierModes
			// entry throws here, even for an unrelated type.
			Dictionary<IdentifierTypes, CountryIdentifierModes> effectiveModes = config.GetIdentifierModes();
			if (effectiveModes.TryGetValue(type, out CountryIdentifierModes effectiveMode)) {
				return effectiveMode;
			}
			return DefaultIdentifierMode;
		}

		/// <summary>
		/// Gets the configured mode for the default identifier type.
		/// </summary>
		public static CountryIdentifierModes GetModeForDefaultType(this IdentifierScopeConfig config) {
			IdentifierTypes defaultType = config.GetDefaultIdentifierType();
			return config.GetModeForType(defaultType);
		}

		/// <summary>
		/// Whether a specific identifier type is required according to the configured mode.
		/// </summary>
		public static bool IsIdentifierRequiredForType(this IdentifierScopeConfig config, IdentifierTypes type) {
			// A type with no configured mode takes NoIdentifier, so whether it is required follows
			// from that mode's IsNullable.
			return !config.GetModeForType(type).IsNullable();
		}

		/// <summary>
		/// Whether the non-empty value of the given identifier type must be informed by the user.
		/// When multiple identifiers are disabled, the default type decides; otherwise the selected
		/// type is required when it is configured as required.
		/// </summary>
		public static bool IsIdentifierValueRequired(this IdentifierScopeConfig config, IdentifierTypes? selectedType) {
			// With a single identifier per user, selectedType is ignored and the default type
			// decides.
			if (!config.EnableMultipleIdentifiersPerUser) {
				return config.IsIdentifierRequiredForType(config.GetDefaultIdentifierType());
			}
			// With multiple identifiers and no selected type, a value is never required here.
			return selectedType is not null && config.IsIdentifierRequiredForType(selectedType.Value);
		}

		/// <summary>
		/// Whether at least one identifier must be registered, among all the allowed types.
		/// </summary>
		public static bool IsAtLeastOneIdentifierRequired(this IdentifierScopeConfig config) {
			return config.EnableMultipleIdentifiersPerUser && config.RequireAtLeastOneIdentifier;
		}

		/// <summary>
		/// Whether any identifier (the specific value or any of the user's registered identifiers) is required.
		/// </summary>
		public static bool IsIdentifierRequired(this IdentifierScopeConfig config, IdentifierTypes? selectedType) {
			// Either condition alone makes an identifier required.
			return config.IsIdentifierValueRequired(selectedType) || config.IsAtLeastOneIdentifierRequired();
		}

		/// <summary>
		/// Whether the identifier required data is missing: either the required identifier value was not
		/// informed, or at least one identifier must be registered and the user has none.
		/// </summary>
		public static bool IsRequiredIdentifierMissing(
			this IdentifierScopeConfig config,
			IdentifierTypes? selectedType,
			string? identifier,
			List<UserIdentifierModel>? identifiers
		) {
			// A missing required value returns true before registered identifiers are considered.
			if (config.IsIdentifierValueRequired(selectedType) && string.IsNullOrEmpty(identifier)) {
				return true;
			}
			// Example: with multiple identifiers and RequireAtLeastOneIdentifier both on, an empty
			// identifier and a registered list holding only a CPF with an empty value counts as
			// missing.
			return config.IsAtLeastOneIdentifierRequired() && !config.HasAnyAllowedIdentifier(identifier, identifiers);
		}

		/// <summary>
		/// Whether the user has at least one identifier registered of any allowed type,
		/// counting the identifier being informed along with the user's registered identifiers.
		/// </summary>
		public static bool HasAnyAllowedIdentifier(this IdentifierScopeConfig config, string? identifier, List<UserIdentifierModel>? identifiers) {
			// An informed identifier counts whatever its type. Only registered identifiers are
			// filtered by the allowed types.
			if (!string.IsNullOrEmpty(identifier)) {
				return true;
			}

			List<IdentifierTypes> allowedTypes = config.GetAllowedIdentifierTypes();
			// A null list, or an empty allowed-types list, gives false.
			return identifiers is not null && identifiers.Any(i => !string.IsNullOrEmpty(i.Value) && allowedTypes.Contains(i.Type));
		}
	}
}

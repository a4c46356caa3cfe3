using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Configuration;
using WebApiThrottle;

namespace Melsano.TelreTo.Site.Classes {

	/// <summary>
	/// Provides a <see cref="ThrottlePolicy"/> from the application
	/// configuration file
	/// </summary>
	public class CustomThrottlePolicyProvider : IThrottlePolicyProvider {

		#region Configuration property names

		private const string SettingNamePrefix = "Throttling";
		private const string RulesListName = "Rules";
		private const string WhitelistListName = "Whitelist";
		private const bool DefaultIpThrottling = true;
		private const bool DefaultClientThrottling = true;
		private const bool DefaultEndpointThrottling = true;
		/// <summary>
		/// Zero stands for "no limit" in WebApiThrottle period settings.
		/// </summary>
		private const long NoLimit = 0;

		#endregion

		readonly IEnumerable<ThrottlePolicyRule> presetRules;
		readonly IEnumerable<ThrottlePolicyWhitelist> presetWhitelist;

		private ThrottlePolicySettings settings;
		protected ThrottlePolicySettings Settings {
			get {
				// Read once per instance and cached, so configuration changes need a new provider.
				if (settings == null) {
					settings = new ThrottlePolicySettings {
						// there are 3 bits of configuration regarding checking requests:
						IpThrottling = tryGetBoolSetting("IpThrottling") ?? DefaultIpThrottling,
						ClientThrottling = tryGetBoolSetting("ClientThrottling") ?? DefaultClientThrottling,
						EndpointThrottling = tryGetBoolSetting("EndpointThrottling") ?? DefaultEndpointThrottling,

						// There are 5 period limits (these will be the default limits for the rules,
						// which might override any of those limits)
						LimitPerSecond = tryGetLongSetting("LimitPerSecond") ?? NoLimit,
						LimitPerMinute = tryGetLongSetting("LimitPerMinute") ?? NoLimit,
						LimitPerHour = tryGetLongSetting("LimitPerHour") ?? NoLimit,
						LimitPerDay = tryGetLongSetting("LimitPerDay") ?? NoLimit,
						LimitPerWeek = tryGetLongSetting("LimitPerWeek") ?? NoLimit
					};
				}
				return settings;
			}
		}

		public bool ReadEnabled() {
			bool? configValue = tryParseBool( getSetting("Enabled") );
			// Throttling is off unless Enabled parses as true.
			return configValue ?? false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomThrottlePolicyProvider"/> class.
		/// </summary>
		public CustomThrottlePolicyProvider(
			IEnumerable<ThrottlePolicyRule> presetRules = null,
			IEnumerable<ThrottlePolicyWhitelist> presetWhitelist = null
		) {
			this.presetRules = presetRules;
			this.presetWhitelist = presetWhitelist;
		}

		/// <summary>
		/// Returns the settings for IpThrottling, ClientThrottling and EndpointThrottling
		/// (enabled by default) and the default limits for all periods (no limit by default)
		/// </summary>
		/// <returns>The config.</returns>
		public ThrottlePolicySettings ReadSettings() {
			return Settings;
		}

		/// <summary>
		/// Returns the list of rules read from the configuration, followed by the preset rules.
		///
		/// Each rule is read from the settings of its index in the rules list and must
		/// have a valid PolicyType. Limits not configured for a rule fall back to the
		/// default limits of the settings.
		/// </summary>
		/// <returns>The rules.</returns>
		public IEnumerable<ThrottlePolicyRule> AllRules() {
			List<ThrottlePolicyRule> res = new List<ThrottlePolicyRule>();

			// An index counts as present if any of these keys is non-empty; scanning stops at the
			// first gap, so Rules_0, Rules_1 and Rules_3 yield only two rules.
			string[] checkProps = { "LimitPerSecond", "LimitPerMinute", "LimitPerHour", "LimitPerDay", "LimitPerWeek", "Entry", "PolicyType" };
			for (int n = 0; isElementDefined(RulesListName, n, checkProps); n++) {
				res.Add(new ThrottlePolicyRule {
					LimitPerSecond = tryGetLongSetting(RulesListName, n, "LimitPerSecond") ?? Settings.LimitPerSecond,
					LimitPerMinute = tryGetLongSetting(RulesListName, n, "LimitPerMinute") ?? Settings.LimitPerMinute,
					LimitPerHour = tryGetLongSetting(RulesListName, n, "LimitPerHour") ?? Settings.LimitPerHour,
					LimitPerDay = tryGetLongSetting(RulesListName, n, "LimitPerDay") ?? Settings.LimitPerDay,
					LimitPerWeek = tryGetLongSetting(RulesListName, n, "LimitPerWeek") ?? Settings.LimitPerWeek,
					Entry = getSetting(RulesListName, n, "Entry"),
					PolicyType = tryGetEnumSetting<ThrottlePolicyType>(RulesListName, n, "PolicyType") ?? throw new FormatException($"Bad rules policy type for item #{n}: {getSetting(RulesListName, n, "PolicyType")}")
				});
			}

			// Preset rules come after configured ones.
			if (presetRules?.Any() == true) {
				res.AddRange(presetRules);
			}

			return res;
		}

		/// <summary>
		/// Returns the whitelist entries read from the configuration, each with its
		/// Entry and PolicyType, followed by the preset whitelist.
		/// </summary>
		/// <returns>The whitelist flags<see cref="ThrottlePolicyWhitelist"/>.</returns>
		public IEnumerable<ThrottlePolicyWhitelist> AllWhitelists() {
			List<ThrottlePolicyWhitelist> res = new List<ThrottlePolicyWhitelist>();

			string[] checkProps = { "Entry", "PolicyType" };
			for (int n = 0; isElementDefined(WhitelistListName, n, checkProps); n++) {
				res.Add(new ThrottlePolicyWhitelist {
					Entry = getSetting(WhitelistListName, n, "Entry"),
					PolicyType = tryGetEnumSetting<ThrottlePolicyType>(WhitelistListName, n, "PolicyType") ?? throw new FormatException($"Bad whitelist policy type for item #{n}: {getSetting(WhitelistListName, n, "PolicyType")}")
				});
			}

			if (presetWhitelist?.Any() == true) {
				res.AddRange(presetWhitelist);
			}
			
			return res;
		}

		private static long? tryParseLong(string s) {
			if (!String.IsNullOrEmpty(s) && long.TryParse(s, out long longValue)) return longValue;
			else return null;
		}
		private static long? tryGetLongSetting(string name) {
			return tryParseLong(getSetting(name));
		}
		private static long? tryGetLongSetting(string arrayName, int index, string propName) {
			return tryParseLong(getSetting(arrayName, index, propName));
		}

		private static bool? tryParseBool(string s) {
			// Case-insensitive; "Yes" and "N" are accepted, while anything else, including empty,
			// gives null and the default applies.
			switch ((s ?? "").ToLower()) {
				case "1":
				case "true":
				case "yes":
				case "y":
					return true;
				case "0":
				case "false":
				case "no":
				case "n":
					return false;
				default:
					return null;
			}
		}
		private static bool? tryGetBoolSetting(string name) {
			return tryParseBool(getSetting(name));
		}
		private static bool? tryGetBoolSetting(string arrayName, int index, string propName) {
			return tryParseBool(getSetting(arrayName, index, propName));
		}

		private static TEnum? tryParseEnum<TEnum>(string s) where TEnum : struct {
			if (Enum.TryParse(s, out TEnum res)) return res;
			else return null;
		}
		private static TEnum? tryGetEnumSetting<TEnum>(string name) where TEnum : struct {
			return tryParseEnum<TEnum>(getSetting(name));
		}
		private static TEnum? tryGetEnumSetting<TEnum>(string arrayName, int index, string propName) where TEnum : struct {
			return tryParseEnum<TEnum>(getSetting(arrayName, index, propName));
		}

		private static string getSetting(string name) {
			return ConfigurationManager.AppSettings[SettingNamePrefix + "_" + name];
		}
		private static string getSetting(string arrayName, int index, string propName) {
			// Example key: Throttling_Rules_0_LimitPerMinute.
			return ConfigurationManager.AppSettings[$"{SettingNamePrefix}_{arrayName}_{index}_{propName}"];
		}

		private static bool isElementDefined(string arrayName, int index, params string[] propNames) {
			foreach (var propName in propNames) {
				if(!String.IsNullOrEmpty(getSetting(arrayName, index, propName))) return true;
			}
			return false;
		}
	}
}

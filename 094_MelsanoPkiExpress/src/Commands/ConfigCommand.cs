using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Melsano.PkiExpress.Attributes;
using Melsano.PkiExpress.Configuration;
using O = af.O;
using System.Reflection;
using StringResources;

namespace Melsano.PkiExpress.Commands {

	/// <summary>
	/// Maps every Settings value to the name users type and see. That name is the
	/// SettingNameAttribute name when the attribute is present, otherwise the enum member name.
	/// </summary>
	class ConfigCommand : Command<ConfigCommandOptions> {
		private Dictionary<string, Settings> settingValues;
		private Dictionary<Settings, string> settingNames;

		public ConfigCommand() {
			// Name lookups ignore case. If two names differ only in case, the later one silently
			// replaces the earlier in this map.
			settingValues = new Dictionary<string, Settings>(StringComparer.OrdinalIgnoreCase);
			settingNames = new Dictionary<Settings, string>();
			foreach (Settings setting in Enum.GetValues(typeof(Settings))) {
				var name = setting.ToString();
				var nameAttr = typeof(Settings).GetField(name).GetCustomAttribute<SettingNameAttribute>();
				if (nameAttr != null) {
					name = nameAttr.Name;
				}

				settingValues[name] = setting;
				settingNames[setting] = name;
			}
		}

		public override bool SkipActivation {
			get {
				return true;
			}
		}

		public override string Name {
			get {
				return StringTable.GetString(487317046);
			}
		}

		public override string Description {
			get {
				return StringTable.GetString(487317065);
			}
		}

		/// <summary>
		/// No positional arguments are accepted. Everything comes in through options, and Execute
		/// rejects any stray argument, naming the first one.
		/// </summary>
		public override int? MaxArguments {
			get {
				return 0;
			}
		}

		public override IEnumerable<string> Syntax {
			get {
				return new string[] {
					// 0
					StringTable.GetString(487311894) + Name + StringTable.GetString(487317107),
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487317122),
					StringTable.GetString(487317196),
					StringTable.GetString(487316745),
					string.Empty,
					StringTable.GetString(487316849),
					string.Empty,
					StringTable.GetString(487316891),
					StringTable.GetString(487316971),
					StringTable.GetString(487316548),
					StringTable.GetString(487316668),
					StringTable.GetString(487316733),
					StringTable.GetString(487318341),
					string.Format(StringTable.GetString(487318405), 80),
					StringTable.GetString(487318488),
					StringTable.GetString(487318035),
					StringTable.GetString(487318126),
					StringTable.GetString(487318217),
					StringTable.GetString(487318258),
					StringTable.GetString(487317870),
					StringTable.GetString(487317982),
					StringTable.GetString(487317563),
				};
			}
		}

		/// <summary>
		/// Performs this command's actions.
		/// </summary>
		protected override IEnumerable<string> Execute(List<string> arguments, ConfigCommandOptions options) {
			if (O.Optimized.ListAny(arguments)) {
				throw new BadSyntaxException(StringTable.GetString(487317631) + Name + StringTable.GetString(487317620) + arguments[0]);
			}

			// actually set properties
			foreach (var argument in options.Sets) {
				set(argument);
			}

			// actually get properties
			foreach (var name in options.Gets) {
				get(name, options.Effective);
			}

			// if no sets or gets, simply show the effective or set settings
			if (!O.Optimized.ListAny(options.Sets) && !O.Optimized.ListAny(options.Gets)) {
				list(options.Effective);
			}

			return null;
		}

		/// <summary>
		/// Sets a value for PKI Express settings.
		/// </summary>
		private void set(string argument) {
			// split argument into name and value
			var m = Regex.Match(argument, StringTable.GetString(487317709));
			// A malformed argument aborts the command. Sets earlier in the same invocation have
			// already been applied.
			if (!m.Success) {
				throw new BadSyntaxException(StringTable.GetString(487317722) + argument + StringTable.GetString(487313092));
			}

			// The pattern must capture the name in group 1 and the value in group 2.
			var name = m.Groups[1].Value;
			var value = m.Groups[2].Value;

			// try to map the setting name to the Settings enum
			Settings setting;
			// Unknown names are rejected before anything is written.
			if (!settingValues.TryGetValue(name, out setting)) {
				throw new BadSyntaxException(StringTable.GetString(487317749) + name);
			}

			// actually set the value
			ConfigManager.Set(setting, value);

			// Echoes the canonical setting name, not the user's spelling. For example, typing
			// "FOO=1" still prints the registered name.
			Console.WriteLine(settingNames[setting] + StringTable.GetString(487319319) + value + StringTable.GetString(487313092));
		}

		/// <summary>
		/// Returns a setting value to the terminal.
		/// </summary>
		private void get(string name, bool effective) {
			// try to map this name to a Setting
			Settings setting;
			if (!settingValues.TryGetValue(name, out setting)) {
				throw new BadSyntaxException(StringTable.GetString(487317749) + name);
			}

			Console.WriteLine(ConfigManager.Get(setting, effective));
		}

		/// <summary>
		/// Lists the current value of all settings.
		/// </summary>
		private void list(bool effective) {
			// the set of name/value pairs to be shown
			var items = new Dictionary<string, string>();

			// populate the items dict
			foreach (Settings setting in Enum.GetValues(typeof(Settings))) {
				var value = ConfigManager.Get(setting, effective);
				// Settings with a null or empty value are left out of the listing.
				if (!string.IsNullOrEmpty(value)) {
					items[settingNames[setting]] = value;
				}
			}

			if (items.Any()) {
				// get max name length
				var maxLen = items.Max(s => s.Key.Length);

				// output name/value pairs to the terminal aligned at the equals character
				foreach (var item in items) {
					Console.WriteLine(item.Key.PadRight(maxLen, ' ') + StringTable.GetString(487319335) + item.Value);
				}
			} else {
				// Reached when every setting is null or empty.
				Console.WriteLine(StringTable.GetString(487319357));
			}
		}

	} // class

} // namespace

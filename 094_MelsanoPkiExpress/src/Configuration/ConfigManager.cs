using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Melsano.PkiExpress.Configuration {
	/// <summary>
	/// Settings kept in two stores (ConfigStores): the machine store in ConfigDir, shared by all users
	/// and where the activation is saved, and the user store in the user's application data folder.
	/// The effective value of a setting is the user's one when set, otherwise the machine's one.
	/// </summary>
	internal static class ConfigManager {

		private const string ConfigFileName = "config.json";

		internal static ILogger logger = Log.ForContext(typeof(ConfigManager));

		public static string ConfigDir { get; private set; }

		public static string UserConfigDir { get; private set; }

		public static string UserTempDir { get; private set; }

		public static string UserName { get; private set; }

		public static string LogDir => Get(Settings.LogDir, true);
		public static string LogLevel => Get(Settings.LogLevel, true);
		public static string ProxyHost => Get(Settings.ProxyHost, true);
		public static string ProxyPort => Get(Settings.ProxyPort, true);
		public static string ProxyUsername => Get(Settings.ProxyUsername, true);
		public static string ProxyPassword => Get(Settings.ProxyPassword, true);
		public static string CrlDownloadTimeout => Get(Settings.CrlDownloadTimeout, true);
		public static string CAIssuersDownloadTimeout => Get(Settings.CAIssuersDownloadTimeout, true);
		public static string TimestampRequestTimeout => Get(Settings.TimestampRequestTimeout, true);

		public static void Initialize() {
			UserName = Environment.UserName;
			ConfigDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Melsano", "PkiExpress");
			UserConfigDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Melsano", "PkiExpress");
			UserTempDir = Path.Combine(Path.GetTempPath(), "pkie-" + UserName);
		}

		/// <summary>
		/// The user store's value or, when effective, the value in force (user, else machine).
		/// </summary>
		public static string Get(Settings setting, bool effective) {
			string value;
			if (read(ConfigStores.User).TryGetValue(setting.ToString(), out value) && !string.IsNullOrEmpty(value)) {
				return value;
			}
			if (effective && read(ConfigStores.Machine).TryGetValue(setting.ToString(), out value)) {
				return value;
			}
			return null;
		}

		/// <summary>
		/// Sets (or, with an empty value, clears) a setting in the user store.
		/// </summary>
		public static void Set(Settings setting, string value) {
			var values = read(ConfigStores.User);
			if (string.IsNullOrEmpty(value)) {
				values.Remove(setting.ToString());
			} else {
				values[setting.ToString()] = value;
			}
			var path = getPath(ConfigStores.User);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
		}

		private static string getPath(ConfigStores store) {
			if (ConfigDir == null) {
				Initialize();
			}
			return Path.Combine(store == ConfigStores.Machine ? ConfigDir : UserConfigDir, ConfigFileName);
		}

		private static Dictionary<string, string> read(ConfigStores store) {
			var path = getPath(store);
			try {
				if (File.Exists(path)) {
					return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
				}
			} catch (Exception ex) {
				logger.Error(ex, "Error reading settings from " + path);
			}
			return new Dictionary<string, string>();
		}
	}
}
